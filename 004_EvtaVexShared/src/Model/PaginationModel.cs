namespace EvtaVex.Shared.Model
{
    /// <summary>Paging state of a list: the page shown (from 1), its size and the row count.</summary>
    public class PaginationModel
    {
        public int CurrentPage { get; set; } = 1;
        public int PageSize { get; set; } = 20;
        public int TotalItems { get; set; }

        public void GoToPage(int page) => CurrentPage = Math.Max(1, page);
    }
}
