using ClosedXML.Excel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Model;
using System.Text.Json;
using ExcelDataReader;

namespace EvtaVex.Shared.Pages;

[Authorize]
[Route("/orders/add")]
public partial class SiparisGirisEkle : ComponentBase
{
	/// <summary>
	/// Holds the current conversion ratio for the page; it is a plain double field, so it starts at
	/// zero until something assigns it.
	/// </summary>
	private double currentDonusumOrani;

	// Önizleme tablosu için liste
	private List<CustomerOrder> previewOrders = new();

	// Kayıt işlemi sırasında buton/overlay kilitleme
	private bool isSaving;

	// Kayıt sonrası onay modalı görünürlüğü
	private bool showSaveConfirmModal;

	// Ardışık numaralandırma bir kez eklensin mi
	private bool autoSiraApplied;

	// Excel içe aktar, dışa aktar aktiflik durumu
	private bool isImporting;

	// Önizlemede oluşan hatalar
	private List<string> validationErrors = new();

	// CustomerOrder.razor'daki modal ve cari listesi için
	private bool showCariModal;
	/// <summary>
	/// True while the account list for the account picker is being loaded.
	/// </summary>
	private bool isLoadingCari;

	// Şube modal durumu
	private bool showSubeModal;

	// Yeni Ürün Modal
	private bool showNewProductModal;
	/// <summary>
	/// Set while a new product is being saved.
	/// </summary>
	private bool isSavingProduct;

	// Yeni Cari alanları
	private bool showNewCariForm;
	/// <summary>
	/// Set while a new customer account is being saved.
	/// </summary>
	private bool isSavingCari;

	//Yeni Şube
	private bool showNewSubeForm;
	private bool isSavingSube;
}
