namespace EvtaVex.Shared.Services.Migration;

/// <summary>Artımlı aktarımda hedefte zaten bulunan kayıtla ne yapılacağı.</summary>
public enum MergeBehavior
{
    /// <summary>Birleştirme anahtarı aynı olan hedef satırı silinir, kaynaktaki yazılır.</summary>
    Replace,
    /// <summary>Şirket başına tek satır (ayarlar): kaynakta satır varsa hedefteki şirket satırı değiştirilir.
    /// Yerel ve bulut şirket kimliği farklı olabildiğinden anahtar karşılaştırılmaz.</summary>
    CompanyRow,
    /// <summary>Belge numarası sayaçları: artımlı aktarımda hedefteki sayaçlar silinir, kopyalanmaz;
    /// bir sonraki numara birleşmiş belgelerin en büyüğünden yeniden başlatılır.</summary>
    ResetCounter
}

/// <summary>Bir iş tablosunun taşıma tanımı. Kolonlar iki motorda ortak olanlardır (tenant_id yalnız MySQL'de var).</summary>
public sealed record TableSpec(string Name, string[] Pk, string[] MergeKey)
{
    public MergeBehavior Merge { get; init; } = MergeBehavior.Replace;
    /// <summary>Anahtar şirketten bağımsız tekildir (belge numaraları, dosya kimlikleri): hedefte şirket kapsamı uygulanmaz.</summary>
    public bool GlobalKey { get; init; }
    /// <summary>AUTO_INCREMENT <c>id</c> kolonu var; artımlı aktarımda id hedefte yeniden verilir.</summary>
    public bool HasIdentityId { get; init; }
    /// <summary>Satır tablosunun belge tablosu; güncellenen belgenin satırları yeniden yazılır.</summary>
    public string? ParentTable { get; init; }
    /// <summary>Belge tablosunun birleştirme anahtarına karşılık gelen kolonlar.</summary>
    public string[] ParentKey { get; init; } = Array.Empty<string>();
}

/// <summary>Taşınan iş tabloları, kopyalama sırasıyla (tmp_* ve file_blobs hariç; nesneler ayrı evrede taşınır).</summary>
public static class MigrationCatalog
{
    public static IReadOnlyList<TableSpec> Tables { get; } = new TableSpec[]
    {
        new("FileObjects", new[] { "id" }, new[] { "sha256" }) { GlobalKey = true },
        new("StockCards", new[] { "product_code", "company_id" }, new[] { "product_code" }),
        new("Customers", new[] { "customer_code", "company_id" }, new[] { "customer_code" }),
        new("CompanyBranches", new[] { "branch_code", "company_id" }, new[] { "branch_code" }),
        new("Carriers", new[] { "carrier_code", "company_id" }, new[] { "carrier_code" }),
        new("AppSettings", new[] { "company_id" }, new[] { "company_id" }) { Merge = MergeBehavior.CompanyRow },
        new("LabelSettings", new[] { "company_id" }, new[] { "company_id" }) { Merge = MergeBehavior.CompanyRow },
        new("EInvoicingSettings", new[] { "company_id" }, new[] { "company_id" }) { Merge = MergeBehavior.CompanyRow },
        new("UserColumnPreferences", new[] { "company_id", "user_id", "page_name" }, new[] { "user_id", "page_name" }),
        new("OrderLines", new[] { "order_no", "order_line" }, new[] { "order_no", "order_line" }) { GlobalKey = true },
        new("ShipmentOrders", new[] { "id" }, new[] { "shipment_no" }) { GlobalKey = true, HasIdentityId = true },
        new("ShipmentOrderLines", new[] { "shipment_no", "shipment_line" }, new[] { "shipment_no", "shipment_line" })
            { GlobalKey = true, ParentTable = "ShipmentOrders", ParentKey = new[] { "shipment_no" } },
        new("Barcodes", new[] { "barcode_no" }, new[] { "barcode_no" }) { GlobalKey = true },
        new("LoadingOrders", new[] { "id" }, new[] { "loading_no" }) { GlobalKey = true, HasIdentityId = true },
        new("LoadingOrderLines", new[] { "loading_no", "loading_line" }, new[] { "loading_no", "loading_line" })
            { GlobalKey = true, ParentTable = "LoadingOrders", ParentKey = new[] { "loading_no" } },
        new("Invoices", new[] { "id" }, new[] { "invoice_no" }) { GlobalKey = true, HasIdentityId = true },
        new("InvoiceLines", new[] { "invoice_no", "line_no" }, new[] { "invoice_no", "line_no" })
            { GlobalKey = true, ParentTable = "Invoices", ParentKey = new[] { "invoice_no" } },
        new("DespatchNotes", new[] { "id" }, new[] { "despatch_no" }) { GlobalKey = true, HasIdentityId = true },
        new("DespatchNoteLines", new[] { "despatch_no", "line_no" }, new[] { "despatch_no", "line_no" })
            { GlobalKey = true, ParentTable = "DespatchNotes", ParentKey = new[] { "despatch_no" } },
        new("DocumentNumberSequence", new[] { "company_id", "document_type", "year" }, new[] { "company_id", "document_type", "year" })
            { Merge = MergeBehavior.ResetCounter },
    };
}
