/*
 * Copies migrated data into a SQLite database. OpenAsync opens the connection kept in _conn,
 * EnsureWritableAsync checks that the database accepts writes, and CreateSchemaAsync builds the
 * tables by turning an embedded MySQL schema into SQLite DDL. After that the table methods clear,
 * insert, count, list merge keys and delete rows. Every table method uses _conn with a
 * null-forgiving operator, so OpenAsync must run first, and nothing works after DisposeAsync.
 * ScopeFor picks a company scope per table and MigrationCompanyScope turns it into WHERE text;
 * inserted rows get their company_id replaced by the target company, while object blobs go to an
 * optional store.
 */
using System.Data.Common;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using EvtaVex.Shared.Data;
using Alsanex.Storage;

namespace EvtaVex.Shared.Services.Migration;

/// <summary>
/// SQLite migrasyon hedefi.
///
/// <para>Şema literal bir MySQL şemasından <see cref="TranslateSchema"/> ile SQLite DDL'e çevrilerek
/// kurulur. Şirket kapsamı <see cref="MigrationCompanyScope"/> üzerinden uygulanır.</para>
/// </summary>
public sealed class SqliteMigrationTarget : IMigrationTarget, IAsyncDisposable
{
    /// <summary>
    /// Null until OpenAsync runs and again after DisposeAsync. Every command is built on this one
    /// connection, so all calls share it in sequence.
    /// </summary>
    private SqliteConnection? _conn;
    // Nesneleri (fotoğraf/kılavuz/ek dosya) yazacak depo; null ise nesne taşınmaz.
    private readonly IObjectStore? _store;
    /// <summary>
    /// Target company. When it is non-null and non-empty, InsertBatchAsync overwrites the
    /// company_id value of each inserted row with it. ScopeFor also hands it to
    /// MigrationCompanyScope for tables that are not global-keyed and whose rows are not reset
    /// counters.
    /// </summary>
    private readonly string? _companyId;

    /// <summary>
    /// Both arguments are optional. With no store, object migration is switched off through
    /// SupportsObjects. With no company id, inserted company_id values are written as they arrive,
    /// and ScopeFor returns null for every table.
    /// </summary>
    public SqliteMigrationTarget(IObjectStore? store = null, string? companyId = null)
    {
        _store = store;
        _companyId = companyId;
    }

    /// <summary>
    /// Display name of this target. It has no effect on any SQL the class runs.
    /// </summary>
    public string Name => "SQLite";
    /// <summary>
    /// Callers can check this before sending objects. It is true only when a store was passed to
    /// the constructor.
    /// </summary>
    public bool SupportsObjects => _store is not null;

    /// <summary>
    /// Hands the check to LocalStoreObjects, passing the stored _store as it is, even when it is
    /// null. The SQLite connection plays no part here.
    /// </summary>
    public Task<bool> HasObjectAsync(MigrationObject obj, CancellationToken ct)
        => LocalStoreObjects.HasAsync(_store, obj, ct);

    /// <summary>
    /// Object bytes go through LocalStoreObjects to the object store, never into the SQLite file.
    /// This is separate from the file_blobs table created by CreateSchemaAsync.
    /// </summary>
    public Task WriteObjectAsync(MigrationObject obj, Stream data, CancellationToken ct)
        => LocalStoreObjects.WriteAsync(_store, obj, data, ct);

    /// <summary>
    /// Must be awaited before any table method. Calling it twice replaces _conn without disposing
    /// the earlier connection.
    /// </summary>
    public async Task OpenAsync(string connectionString)
    {
        _conn = new SqliteConnection(connectionString);
        await _conn.OpenAsync();
    }

    /// <summary>
    /// Probes for write access by creating and then dropping a scratch table. A read-only or locked
    /// file makes the first statement throw, so the problem shows up before any migration data is
    /// touched.
    /// </summary>
    public async Task EnsureWritableAsync()
    {
        // IF NOT EXISTS lets the probe succeed even if a scratch table was left behind by an
        // earlier run that stopped between these two statements.
        await Exec("CREATE TABLE IF NOT EXISTS \"_alsanex_migtest\" (x INTEGER)");
        // Removes the scratch table so that the probe leaves the schema as it found it.
        await Exec("DROP TABLE IF EXISTS \"_alsanex_migtest\"");
    }

    /// <summary>
    /// Builds the target schema. Each MySQL CREATE TABLE is turned into SQLite form and run in the
    /// order it appears. Every generated statement uses IF NOT EXISTS, so running this again skips
    /// existing tables and does not change their columns. Indexes are dropped by the translation,
    /// so the SQLite tables get only their primary key and UNIQUE constraints.
    /// </summary>
    public async Task CreateSchemaAsync()
    {
        // MySQL şemasını SQLite DDL'e çevirip her CREATE ifadesini sırayla uygula.
        foreach (var stmt in TranslateSchema(@"
CREATE TABLE IF NOT EXISTS OrderLines (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    order_no              VARCHAR(64)   NOT NULL,
    order_line            INT           NOT NULL,
    customer_code         VARCHAR(64)   NOT NULL DEFAULT '',
    product_code          VARCHAR(64)   NOT NULL DEFAULT '',
    quantity              DOUBLE        NOT NULL DEFAULT 0,
    quantity2             DOUBLE        NOT NULL DEFAULT 0,
    unit1                 VARCHAR(32)   DEFAULT '',
    unit2                 VARCHAR(32)   DEFAULT '',
    pkg_per_unit          INT           NOT NULL DEFAULT 0,
    pkg_qty               INT           DEFAULT 0,
    branch_code           VARCHAR(64)   DEFAULT '',
    shipped_qty           DOUBLE        DEFAULT 0,
    loaded_qty            DOUBLE        DEFAULT 0,
    is_produced           TINYINT(1)    DEFAULT 0,
    po_no                 VARCHAR(64)   DEFAULT '',
    unit_price            DOUBLE        DEFAULT 0,
    price_currency        VARCHAR(8)    DEFAULT 'USD',
    description           VARCHAR(500)  DEFAULT '',
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    PRIMARY KEY (tenant_id, order_no, order_line),
    INDEX idx_ol_customer_code (tenant_id, customer_code),
    INDEX idx_ol_shipped       (tenant_id, shipped_qty, quantity),
    INDEX idx_ol_company       (tenant_id, company_id, is_deleted)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS ShipmentOrders (
    id                    INT AUTO_INCREMENT PRIMARY KEY,
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    shipment_no           VARCHAR(64)   NOT NULL,
    created_date          VARCHAR(32)   NULL,
    customer_code         VARCHAR(255)  DEFAULT '',
    branch_code           VARCHAR(255)  DEFAULT '',
    shipment_date         VARCHAR(32)   NULL,
    notes                 VARCHAR(500)  DEFAULT '',
    total_shipment_qty    DOUBLE        DEFAULT 0,
    total_loaded_qty      DOUBLE        DEFAULT 0,
    total_net_weight      DOUBLE        DEFAULT 0,
    total_gross_weight    DOUBLE        DEFAULT 0,
    total_cbm             DOUBLE        DEFAULT 0,
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    UNIQUE KEY uk_so_shipment (tenant_id, shipment_no),
    INDEX idx_so_company  (tenant_id, company_id, is_deleted)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS ShipmentOrderLines (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    shipment_no           VARCHAR(64)   NOT NULL,
    shipment_line         INT           NOT NULL,
    order_no              VARCHAR(64)   DEFAULT '',
    order_line            INT           DEFAULT 0,
    customer_code         VARCHAR(64)   DEFAULT '',
    branch_code           VARCHAR(64)   DEFAULT '',
    product_code          VARCHAR(64)   DEFAULT '',
    shipment_qty          DOUBLE        DEFAULT 0,
    loaded_qty            DOUBLE        DEFAULT 0,
    shipment_pkg_qty      INT           DEFAULT 0,
    pkg_per_unit          INT           DEFAULT 0,
    total_pkg_qty         INT           DEFAULT 0,
    notes                 VARCHAR(500)  DEFAULT '',
    image_path            VARCHAR(500)  DEFAULT '',
    net_weight            DOUBLE        DEFAULT 0,
    gross_weight          DOUBLE        DEFAULT 0,
    cbm                   DOUBLE        DEFAULT 0,
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    PRIMARY KEY (tenant_id, shipment_no, shipment_line),
    INDEX idx_sol_order   (tenant_id, order_no, order_line),
    INDEX idx_sol_company (tenant_id, company_id, is_deleted)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS LoadingOrders (
    id                    INT AUTO_INCREMENT PRIMARY KEY,
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    loading_no            VARCHAR(64)   NOT NULL,
    shipment_no           VARCHAR(255)  DEFAULT '',
    created_date          VARCHAR(32)   NULL,
    customer_code         VARCHAR(255)  DEFAULT '',
    branch_code           VARCHAR(255)  DEFAULT '',
    loading_date          VARCHAR(32)   NULL,
    notes                 VARCHAR(500)  DEFAULT '',
    total_net_weight      DOUBLE        DEFAULT 0,
    total_gross_weight    DOUBLE        DEFAULT 0,
    total_cbm             DOUBLE        DEFAULT 0,
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    UNIQUE KEY uk_lo_loading (tenant_id, loading_no),
    INDEX idx_lo_shipment_no (tenant_id, shipment_no),
    INDEX idx_lo_company     (tenant_id, company_id, is_deleted)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS LoadingOrderLines (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    loading_no            VARCHAR(64)   NOT NULL,
    loading_line          INT           NOT NULL,
    shipment_no           VARCHAR(64)   DEFAULT '',
    shipment_line         INT           DEFAULT 0,
    customer_code         VARCHAR(64)   DEFAULT '',
    branch_code           VARCHAR(64)   DEFAULT '',
    shipment_qty          DOUBLE        DEFAULT 0,
    loaded_qty            DOUBLE        DEFAULT 0,
    despatched_qty        DOUBLE        DEFAULT 0,
    loading_pkg_qty       INT           DEFAULT 0,
    pkg_per_unit          INT           DEFAULT 0,
    total_pkg_qty         INT           DEFAULT 0,
    notes                 VARCHAR(500)  DEFAULT '',
    image_path            VARCHAR(500)  DEFAULT '',
    net_weight            DOUBLE        DEFAULT 0,
    gross_weight          DOUBLE        DEFAULT 0,
    cbm                   DOUBLE        DEFAULT 0,
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    PRIMARY KEY (tenant_id, loading_no, loading_line),
    INDEX idx_lol_shipment_no (tenant_id, shipment_no),
    INDEX idx_lol_company     (tenant_id, company_id, is_deleted)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS Barcodes (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    barcode_no            VARCHAR(255)  NOT NULL,
    shipment_no           VARCHAR(64)   DEFAULT '',
    shipment_line         INT           DEFAULT 0,
    order_no              VARCHAR(64)   DEFAULT '',
    order_line            INT           DEFAULT 0,
    product_code          VARCHAR(64)   DEFAULT '',
    order_qty             DOUBLE        DEFAULT 0,
    pkg_per_unit          INT           DEFAULT 0,
    unit_qty_seq          INT           DEFAULT 0,
    pkg_seq               INT           DEFAULT 0,
    is_loaded             TINYINT(1)    DEFAULT 0,
    is_scanned            TINYINT(1)    DEFAULT 0,
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    PRIMARY KEY (tenant_id, barcode_no),
    INDEX idx_bc_shipment_no (tenant_id, shipment_no),
    INDEX idx_bc_order       (tenant_id, order_no, order_line),
    INDEX idx_bc_company     (tenant_id, company_id, is_loaded)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS StockCards (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    product_code          VARCHAR(64)   NOT NULL,
    product_name          VARCHAR(255)  NOT NULL DEFAULT '',
    product_name_norm     VARCHAR(255)  NOT NULL DEFAULT '',
    model                 VARCHAR(255)  DEFAULT '',
    image_path            VARCHAR(500)  DEFAULT '',
    guide_path            VARCHAR(500)  DEFAULT '',
    `type`                VARCHAR(64)   DEFAULT '',
    unit_price            DOUBLE        DEFAULT 0,
    price_currency        VARCHAR(8)    DEFAULT 'USD',
    dim_width             DOUBLE        DEFAULT 0,
    dim_length            DOUBLE        DEFAULT 0,
    dim_height            DOUBLE        DEFAULT 0,
    dim_unit              VARCHAR(8)    DEFAULT 'cm',
    hs_code               VARCHAR(32)   DEFAULT '',
    pkg_per_unit          INT           DEFAULT 0,
    unit1                 VARCHAR(32)   DEFAULT '',
    unit2                 VARCHAR(32)   DEFAULT '',
    conversion_rate       DOUBLE        DEFAULT 0,
    net_weight            DOUBLE        DEFAULT 0,
    gross_weight          DOUBLE        DEFAULT 0,
    cbm                   DOUBLE        DEFAULT 0,
    weight_unit           VARCHAR(8)    DEFAULT 'kg',
    unit_weight           DOUBLE        DEFAULT 0,
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    PRIMARY KEY (tenant_id, product_code, company_id),
    INDEX idx_sc_code    (tenant_id, product_code),
    INDEX idx_sc_company (tenant_id, company_id, is_deleted)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS FileObjects (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    id                    CHAR(36)      NOT NULL,
    sha256                CHAR(64)      NOT NULL,
    storage_key           VARCHAR(500)  NOT NULL,
    kind                  VARCHAR(32)   NOT NULL DEFAULT '',
    mime                  VARCHAR(100)  NOT NULL DEFAULT '',
    size_bytes            BIGINT        NOT NULL DEFAULT 0,
    width                 INT           NOT NULL DEFAULT 0,
    height                INT           NOT NULL DEFAULT 0,
    provider              VARCHAR(32)   NOT NULL DEFAULT '',
    bucket                VARCHAR(128)  NOT NULL DEFAULT '',
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    PRIMARY KEY (tenant_id, id),
    UNIQUE KEY uk_fo_sha (tenant_id, sha256),
    INDEX idx_fo_company (tenant_id, company_id, is_deleted)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS AppSettings (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    company_id            VARCHAR(64)   NOT NULL,
    default_dim_unit      VARCHAR(8)    NOT NULL DEFAULT 'cm',
    lock_dim_unit         TINYINT(1)    NOT NULL DEFAULT 0,
    default_currency      VARCHAR(8)    NOT NULL DEFAULT 'USD',
    lock_currency         TINYINT(1)    NOT NULL DEFAULT 0,
    default_weight_unit   VARCHAR(8)    DEFAULT 'kg',
    lock_weight_unit      TINYINT(1)    DEFAULT 0,
    default_vat_rate            DOUBLE     NOT NULL DEFAULT 20,
    default_price_includes_vat  TINYINT(1) NOT NULL DEFAULT 0,
    `language`            VARCHAR(8)    DEFAULT '',
    -- Şirket logosu REFERANSI (obj:{id}). Companies tablosu merkezî DB'de YOKTUR (auth SQLite'ta kalır),
    -- bu yüzden logo tenant+şirket kapsamlı olan AppSettings'te durur → aynı tenant'taki HERKES görür.
    company_logo_ref      VARCHAR(500)  NOT NULL DEFAULT '',
    PRIMARY KEY (tenant_id, company_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS LabelSettings (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    company_id            VARCHAR(64)   NOT NULL,
    show_branch           TINYINT(1)    NOT NULL DEFAULT 1,
    show_company_logo     TINYINT(1)    NOT NULL DEFAULT 1,
    show_product_photo    TINYINT(1)    NOT NULL DEFAULT 1,
    show_product_guide    TINYINT(1)    NOT NULL DEFAULT 1,
    show_barcode_qr       TINYINT(1)    NOT NULL DEFAULT 0,
    row1                  VARCHAR(64)   NOT NULL DEFAULT 'Model',
    row2                  VARCHAR(64)   NOT NULL DEFAULT 'ProductName',
    row3                  VARCHAR(64)   NOT NULL DEFAULT 'CustomerName',
    row4                  VARCHAR(64)   NOT NULL DEFAULT 'SecondTitle',
    row5                  VARCHAR(64)   NOT NULL DEFAULT 'City',
    row6                  VARCHAR(64)   NOT NULL DEFAULT 'District',
    PRIMARY KEY (tenant_id, company_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS tmp_loading (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    tmp_no                VARCHAR(64)   NOT NULL,
    line_no               INT           NOT NULL,
    tmp_code              VARCHAR(64)   NOT NULL DEFAULT '',
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    notes                 VARCHAR(500)  NOT NULL DEFAULT '',
    shipment_no           VARCHAR(64)   NOT NULL DEFAULT '',
    shipment_line         INT           NOT NULL DEFAULT 0,
    order_no              VARCHAR(64)   NOT NULL DEFAULT '',
    order_line            INT           NOT NULL DEFAULT 0,
    customer_name         VARCHAR(255)  NOT NULL DEFAULT '',
    product_code          VARCHAR(64)   NOT NULL DEFAULT '',
    product_name          VARCHAR(255)  NOT NULL DEFAULT '',
    shipment_qty          DOUBLE        NOT NULL DEFAULT 0,
    shipment_pkg_qty      INT           NOT NULL DEFAULT 0,
    pkg_per_unit          INT           NOT NULL DEFAULT 0,
    total_pkg_qty         INT           NOT NULL DEFAULT 0,
    scanned_qty           INT           NOT NULL DEFAULT 0,
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    updated_at            VARCHAR(32)   NOT NULL DEFAULT '',
    PRIMARY KEY (tenant_id, tmp_no, line_no),
    INDEX idx_tmpld_code (tenant_id, tmp_code)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS tmp_barcodes (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    tmp_no                VARCHAR(64)   NOT NULL,
    order_no              VARCHAR(64)   NOT NULL DEFAULT '',
    order_line            INT           NOT NULL DEFAULT 0,
    unit_qty_seq          INT           NOT NULL DEFAULT 0,
    pkg_seq               INT           NOT NULL DEFAULT 0,
    barcode_number        VARCHAR(255)  NOT NULL DEFAULT '',
    is_scanned            TINYINT(1)    NOT NULL DEFAULT 0,
    PRIMARY KEY (tenant_id, tmp_no, order_no, order_line, unit_qty_seq, pkg_seq),
    INDEX idx_tmpbc_tmp (tenant_id, tmp_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS Customers (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    customer_code         VARCHAR(64)   NOT NULL,
    customer_name         VARCHAR(255)  NOT NULL DEFAULT '',
    customer_name_norm    VARCHAR(255)  NOT NULL DEFAULT '',
    city                  VARCHAR(64)   DEFAULT '',
    district              VARCHAR(64)   DEFAULT '',
    phone                 VARCHAR(32)   DEFAULT '',
    email                 VARCHAR(128)  DEFAULT '',
    address               VARCHAR(500)  DEFAULT '',
    address2              VARCHAR(500)  DEFAULT '',
    country               VARCHAR(64)   DEFAULT '',
    trade_licence_no      VARCHAR(64)   DEFAULT '',
    is_einvoice_registered TINYINT(1)   NOT NULL DEFAULT 0,
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    PRIMARY KEY (tenant_id, customer_code, company_id),
    INDEX idx_cust_code    (tenant_id, customer_code),
    INDEX idx_cust_company (tenant_id, company_id, is_deleted),
    INDEX idx_cust_name    (tenant_id, customer_name_norm)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS CompanyBranches (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    branch_code           VARCHAR(64)   NOT NULL,
    branch_name           VARCHAR(255)  NOT NULL DEFAULT '',
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    PRIMARY KEY (tenant_id, branch_code, company_id),
    INDEX idx_cb_code    (tenant_id, branch_code),
    INDEX idx_cb_company (tenant_id, company_id, is_deleted)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS UserColumnPreferences (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    company_id            VARCHAR(64)   NOT NULL,
    user_id               VARCHAR(64)   NOT NULL,
    page_name             VARCHAR(64)   NOT NULL,
    preferences           TEXT          NOT NULL,
    PRIMARY KEY (tenant_id, company_id, user_id, page_name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS Invoices (
    id                    INT AUTO_INCREMENT PRIMARY KEY,
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    invoice_no            VARCHAR(64)   NOT NULL,
    invoice_date          VARCHAR(32)   NULL,
    invoice_type          VARCHAR(16)   NOT NULL DEFAULT 'efatura',
    customer_code         VARCHAR(64)   DEFAULT '',
    customer_name         VARCHAR(255)  DEFAULT '',
    branch_code           VARCHAR(64)   DEFAULT '',
    branch_name           VARCHAR(255)  DEFAULT '',
    shipment_no           VARCHAR(64)   DEFAULT '',
    currency              VARCHAR(8)    NOT NULL DEFAULT 'TRY',
    exchange_rate         DOUBLE        NOT NULL DEFAULT 1,
    subtotal              DOUBLE        DEFAULT 0,
    vat_total             DOUBLE        DEFAULT 0,
    discount_total        DOUBLE        DEFAULT 0,
    grand_total           DOUBLE        DEFAULT 0,
    notes                 VARCHAR(500)  DEFAULT '',
    status                VARCHAR(16)   NOT NULL DEFAULT 'draft',
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    UNIQUE KEY uk_inv_invoice (tenant_id, invoice_no),
    INDEX idx_inv_customer   (tenant_id, customer_code),
    INDEX idx_inv_shipment   (tenant_id, shipment_no),
    INDEX idx_inv_company    (tenant_id, company_id, is_deleted),
    INDEX idx_inv_status     (tenant_id, status)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS InvoiceLines (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    invoice_no            VARCHAR(64)   NOT NULL,
    line_no               INT           NOT NULL,
    order_no              VARCHAR(64)   DEFAULT '',
    order_line            INT           DEFAULT 0,
    shipment_no           VARCHAR(64)   DEFAULT '',
    shipment_line         INT           DEFAULT 0,
    product_code          VARCHAR(64)   DEFAULT '',
    product_name          VARCHAR(255)  DEFAULT '',
    quantity              DOUBLE        DEFAULT 0,
    unit                  VARCHAR(32)   DEFAULT '',
    unit_price            DOUBLE        DEFAULT 0,
    vat_rate              DOUBLE        DEFAULT 20,
    line_subtotal         DOUBLE        DEFAULT 0,
    line_vat              DOUBLE        DEFAULT 0,
    line_discount         DOUBLE        DEFAULT 0,
    line_total            DOUBLE        DEFAULT 0,
    description           VARCHAR(500)  DEFAULT '',
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    PRIMARY KEY (tenant_id, invoice_no, line_no),
    INDEX idx_invl_invoice (tenant_id, invoice_no),
    INDEX idx_invl_order   (tenant_id, order_no, order_line),
    INDEX idx_invl_company (tenant_id, company_id, is_deleted)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS EInvoicingSettings (
    tenant_id                     VARCHAR(64)   NOT NULL DEFAULT '',
    company_id                    VARCHAR(64)   NOT NULL,
    company_title                 VARCHAR(255)  NOT NULL DEFAULT '',
    taxpayer_number               VARCHAR(32)   NOT NULL DEFAULT '',
    tax_office                    VARCHAR(128)  NOT NULL DEFAULT '',
    mersis_no                     VARCHAR(32)   DEFAULT '',
    registration_no               VARCHAR(32)   DEFAULT '',
    address                       VARCHAR(500)  DEFAULT '',
    city                          VARCHAR(128)  DEFAULT '',
    district                      VARCHAR(128)  DEFAULT '',
    postal_code                   VARCHAR(16)   DEFAULT '',
    country_code                  VARCHAR(4)    NOT NULL DEFAULT 'TR',
    despatch_prefix               VARCHAR(3)    NOT NULL DEFAULT 'SEV',
    invoice_prefix                VARCHAR(3)    NOT NULL DEFAULT 'FAT',
    archived_invoice_prefix       VARCHAR(3)    NOT NULL DEFAULT 'ARS',
    despatch_taxpayer_start_date  VARCHAR(32)   NULL,
    invoice_taxpayer_start_date   VARCHAR(32)   NULL,
    PRIMARY KEY (tenant_id, company_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS DocumentNumberSequence (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    company_id            VARCHAR(64)   NOT NULL,
    document_type         VARCHAR(16)   NOT NULL,
    year                  INT           NOT NULL,
    last_sequence         INT           NOT NULL DEFAULT 0,
    PRIMARY KEY (tenant_id, company_id, document_type, year)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS Carriers (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    carrier_code          VARCHAR(64)   NOT NULL,
    carrier_name          VARCHAR(255)  NOT NULL DEFAULT '',
    carrier_name_norm     VARCHAR(255)  NOT NULL DEFAULT '',
    tax_number            VARCHAR(32)   DEFAULT '',
    vehicle_plate         VARCHAR(32)   DEFAULT '',
    vehicle_plate_norm    VARCHAR(32)   NOT NULL DEFAULT '',
    driver_name           VARCHAR(255)  DEFAULT '',
    driver_name_norm      VARCHAR(255)  NOT NULL DEFAULT '',
    driver_national_id    VARCHAR(16)   DEFAULT '',
    phone                 VARCHAR(32)   DEFAULT '',
    notes                 VARCHAR(500)  DEFAULT '',
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    PRIMARY KEY (tenant_id, carrier_code, company_id),
    INDEX idx_carr_company (tenant_id, company_id, is_deleted),
    INDEX idx_carr_name    (tenant_id, carrier_name_norm),
    INDEX idx_carr_plate   (tenant_id, vehicle_plate_norm),
    INDEX idx_carr_driver  (tenant_id, driver_name_norm)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS DespatchNotes (
    id                    INT AUTO_INCREMENT PRIMARY KEY,
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    despatch_no           VARCHAR(64)   NOT NULL,
    despatch_date         VARCHAR(32)   NULL,
    actual_despatch_date  VARCHAR(32)   NULL,
    actual_despatch_time  VARCHAR(16)   DEFAULT '',
    customer_code         VARCHAR(64)   DEFAULT '',
    customer_name         VARCHAR(255)  DEFAULT '',
    customer_name_norm    VARCHAR(255)  NOT NULL DEFAULT '',
    branch_code           VARCHAR(64)   DEFAULT '',
    branch_name           VARCHAR(255)  DEFAULT '',
    delivery_address      VARCHAR(500)  DEFAULT '',
    carrier_code          VARCHAR(64)   DEFAULT '',
    total_net_weight      DOUBLE        DEFAULT 0,
    total_gross_weight    DOUBLE        DEFAULT 0,
    total_cbm             DOUBLE        DEFAULT 0,
    total_pkg_qty         INT           DEFAULT 0,
    currency              VARCHAR(8)    NOT NULL DEFAULT 'TRY',
    exchange_rate         DOUBLE        NOT NULL DEFAULT 1,
    price_includes_vat    TINYINT(1)    NOT NULL DEFAULT 0,
    discount_rate         DOUBLE        NOT NULL DEFAULT 0,
    subtotal              DOUBLE        DEFAULT 0,
    discount_total        DOUBLE        DEFAULT 0,
    vat_total             DOUBLE        DEFAULT 0,
    grand_total           DOUBLE        DEFAULT 0,
    notes                 VARCHAR(500)  DEFAULT '',
    status                VARCHAR(16)   NOT NULL DEFAULT 'draft',
    ettn                  VARCHAR(64)   DEFAULT '',
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    UNIQUE KEY uk_dn_despatch (tenant_id, despatch_no),
    INDEX idx_dn_customer    (tenant_id, customer_code),
    INDEX idx_dn_customer_nm (tenant_id, customer_name_norm),
    INDEX idx_dn_carrier     (tenant_id, carrier_code),
    INDEX idx_dn_company     (tenant_id, company_id, is_deleted),
    INDEX idx_dn_status      (tenant_id, status)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS DespatchNoteLines (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    despatch_no           VARCHAR(64)   NOT NULL,
    line_no               INT           NOT NULL,
    loading_no            VARCHAR(64)   DEFAULT '',
    loading_line          INT           DEFAULT 0,
    shipment_no           VARCHAR(64)   DEFAULT '',
    shipment_line         INT           DEFAULT 0,
    order_no              VARCHAR(64)   DEFAULT '',
    order_line            INT           DEFAULT 0,
    customer_code         VARCHAR(64)   DEFAULT '',
    customer_name         VARCHAR(255)  DEFAULT '',
    product_code          VARCHAR(64)   DEFAULT '',
    product_name          VARCHAR(255)  DEFAULT '',
    product_name_norm     VARCHAR(255)  NOT NULL DEFAULT '',
    quantity              DOUBLE        DEFAULT 0,
    invoiced_qty          DOUBLE        DEFAULT 0,
    unit                  VARCHAR(32)   DEFAULT '',
    unit_price            DOUBLE        DEFAULT 0,
    discount_rate         DOUBLE        DEFAULT 0,
    line_discount         DOUBLE        DEFAULT 0,
    vat_rate              DOUBLE        DEFAULT 0,
    line_vat              DOUBLE        DEFAULT 0,
    line_subtotal         DOUBLE        DEFAULT 0,
    line_total            DOUBLE        DEFAULT 0,
    pkg_qty               INT           DEFAULT 0,
    net_weight            DOUBLE        DEFAULT 0,
    gross_weight          DOUBLE        DEFAULT 0,
    cbm                   DOUBLE        DEFAULT 0,
    description           VARCHAR(500)  DEFAULT '',
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    created_by_user_id    VARCHAR(64)   NOT NULL DEFAULT '',
    created_at            VARCHAR(32)   NOT NULL DEFAULT '',
    updated_by_user_id    VARCHAR(64)   NULL,
    updated_at            VARCHAR(32)   NULL,
    deleted_by_user_id    VARCHAR(64)   NULL,
    deleted_at            VARCHAR(32)   NULL,
    is_deleted            TINYINT(1)    NOT NULL DEFAULT 0,
    source_module         VARCHAR(32)   NOT NULL DEFAULT 'Logistics',
    row_version           INT           NOT NULL DEFAULT 1,
    PRIMARY KEY (tenant_id, despatch_no, line_no),
    INDEX idx_dnl_despatch (tenant_id, despatch_no),
    INDEX idx_dnl_loading  (tenant_id, loading_no, loading_line),
    INDEX idx_dnl_company  (tenant_id, company_id, is_deleted)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- Kullanıcı adı MIRROR'ı (yalnız MySQL). Auth tabloları (AppUsers/Roles) her modda yerel
-- SQLite'ta kalır; merkezî DB'de yoktur ve meldaza_data'nın onlara grant'i de yoktur.
-- Sipariş satırlarındaki kullanıcı (kim girdi) kolonunu gösterebilmek için kimliğin gösterim adı
-- login'de buraya upsert edilir (DataLite.UpsertTenantUserAsync). Kimlik KAYNAĞI değildir:
-- burası salt gösterim; kimlik doğrulama login.example session-token'ıdır. Parola/hash TUTULMAZ.
-- user_id = session-token `sub` claim'i = OrderLines.created_by_user_id (GUID string).
-- PROD NOTU: buradaki CREATE yalnız fresh DB'ler içindir — meldaza_data'nın CREATE yetkisi YOK.
-- Prod'a elle uygulandı ve komşu tablolarla collation uyumu için utf8mb4_0900_ai_ci'ye çevrildi
-- (aksi halde JOIN'de ERROR 1267). Bkz. meldaza-ops/infra/mysql/2026-07-13-tenantusers-mirror.sql.
CREATE TABLE IF NOT EXISTS TenantUsers (
    tenant_id             VARCHAR(64)   NOT NULL DEFAULT '',
    user_id               VARCHAR(64)   NOT NULL,
    display_name          VARCHAR(255)  NOT NULL DEFAULT '',
    display_name_norm     VARCHAR(255)  NOT NULL DEFAULT '',
    email                 VARCHAR(255)  NOT NULL DEFAULT '',
    company_id            VARCHAR(64)   NOT NULL DEFAULT '',
    -- Kullanıcı fotoğrafı REFERANSI (obj:{id}). Merkezî modda AppUsers YEREL SQLite'ta kalır ve
    -- oraya yazılan foto başka cihazdan/oturumdan görünmez → foto tenant DB'sinde durmalı.
    photo_ref             VARCHAR(500)  NOT NULL DEFAULT '',
    updated_at            VARCHAR(32)   NOT NULL DEFAULT '',
    PRIMARY KEY (tenant_id, user_id),
    INDEX idx_tu_company (tenant_id, company_id),
    INDEX idx_tu_name    (tenant_id, display_name_norm)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

-- Nesne (fotoğraf/kılavuz/ek dosya) blob'ları — YALNIZ self-hosted (custom) modda kullanılır.
--
-- Neden veritabanında: custom modda binary'ler her cihazın KENDİ diskine yazılıyordu
-- (LocalFileObjectStore). İki sessiz hata üretiyordu: (1) A cihazındaki fotoğrafı B cihazı
-- göremiyordu — oysa aynı hesabın tüm cihazları aynı veritabanını paylaşır; (2) veritabanını
-- yedekleyen müşterinin fotoğrafları yedeğe hiç girmiyordu. Blob'u paylaşılan DB'ye almak
-- ikisini birden çözer ve ek ağ/paylaşım yapılandırması gerektirmez.
-- Bkz. meldaza-ops/legal/compliance-report-2026-08-01-custom-db.md HIGH-2.
--
-- Bulut (central/private) modunda bu tablo KULLANILMAZ: orada nesneler sunucu diskinde durur ve
-- istemci ApiObjectStore ile HTTP üzerinden konuşur (istemci depolama credential'ı görmez).
--
-- obj_key içerik-adreslidir (t/{tenant}/{kind}/{aa}/{sha256}{ext}) → yazma idempotent.
-- 191 sınırı: utf8mb4'te InnoDB tek-kolon indeks sınırı (255 karakter PK, 3072 bayt'ı aşardı).
CREATE TABLE IF NOT EXISTS file_blobs (
    obj_key       VARCHAR(191) NOT NULL,
    sha256        CHAR(64)     NOT NULL DEFAULT '',
    content_type  VARCHAR(127) NOT NULL DEFAULT 'application/octet-stream',
    size_bytes    BIGINT       NOT NULL DEFAULT 0,
    data          LONGBLOB     NOT NULL,
    created_at    DATETIME     NOT NULL,
    PRIMARY KEY (obj_key),
    INDEX idx_fb_sha (sha256)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;
")) {
            // Statements run one at a time with no wrapping transaction. If one fails, the tables
            // created before it stay in place, and a rerun skips them because of IF NOT EXISTS.
            await Exec(stmt);
        }
    }

    /// <summary>Tablonun şirket kapsamı: global anahtarlı ve sayaç sıfırlanan tablolarda null,
    /// diğerlerinde hedef şirket.</summary>
    private string? ScopeFor(TableSpec spec) =>
        (spec.GlobalKey || spec.Merge == MergeBehavior.ResetCounter) ? null : _companyId;

    /// <summary>Tablo adına göre katalogdaki spec'ten kapsam; katalogda olmayan tabloda hedef şirket.</summary>
    private string? ScopeFor(string table)
    {
        // Linear, case-insensitive search by name, so "orderlines" finds the OrderLines spec. The
        // first match wins.
        foreach (var c in MigrationCatalog.Tables)
            if (string.Equals(c.Name, table, StringComparison.OrdinalIgnoreCase)) return ScopeFor(c);
        // Tables missing from the catalog fall back to the target company, the same scope an
        // ordinary company-owned table gets.
        return _companyId;
    }

    /// <summary>
    /// Deletes the table's rows within the scope from ScopeFor(spec). Global-keyed and
    /// reset-counter tables get a null scope, so no target company is passed for them.
    /// </summary>
    public async Task ClearTableAsync(TableSpec spec)
    {
        // _conn! throws NullReferenceException here if OpenAsync was not called.
        using var cmd = _conn!.CreateCommand();
        // WhereAsync receives this same command, so any parameters its WHERE text refers to are
        // bound on the command that runs it. It has to be awaited before the statement runs.
        cmd.CommandText = "DELETE FROM \"" + spec.Name + "\"" +
                          await MigrationCompanyScope.WhereAsync(cmd, _conn, spec.Name, ScopeFor(spec));
        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Writes all rows in one multi-row INSERT. Each row must hold at least columns.Count values,
    /// in the same order as columns. Every value becomes its own parameter, so a batch uses rows ×
    /// columns parameters, and its size must stay within SQLite's limit on host parameters per
    /// statement.
    /// </summary>
    public async Task InsertBatchAsync(TableSpec spec, IReadOnlyList<string> columns,
                                       IReadOnlyList<object?[]> rows)
    {
        // An empty batch returns before any SQL is built. Otherwise the statement would end with
        // "VALUES " and nothing after it.
        if (rows.Count == 0) return;

        // Column names are wrapped in double quotes so that names matching SQL keywords still work
        // as identifiers.
        var colList = string.Join(",", columns.Select(c => $"\"{c}\""));
        // Index of the column whose value is replaced by the target company. It is -1, meaning no
        // replacement, when there is no company id, when the table has no company column, or when
        // the batch does not include company_id. For example, with columns [tenant_id, company_id]
        // and a company id set, this is 1.
        var companyChild = (_companyId is { Length: > 0 } && await MigrationCompanyScope.HasCompanyColumnAsync(_conn!, spec.Name))
            ? IndexOf(columns, "company_id") : -1;
        // The SQL text grows in this builder while parameters are added to cmd in the same loop.
        // This keeps each placeholder next to its value.
        var sb = new StringBuilder();
        // The table name is quoted the same way as the columns, so mixed-case names such as
        // OrderLines are kept exactly.
        sb.Append("INSERT INTO \"").Append(spec.Name).Append("\" (").Append(colList).Append(") VALUES ");

        // One command carries every parameter of the batch, because they all belong to the single
        // INSERT statement built below.
        var cmd = _conn!.CreateCommand();
        // Each row becomes one parenthesized tuple. Two rows of three columns give VALUES
        // (@r0c0,@r0c1,@r0c2),(@r1c0,@r1c1,@r1c2).
        for (var r = 0; r < rows.Count; r++)
        {
            // Commas go only between tuples, never before the first one.
            if (r > 0) sb.Append(',');
            sb.Append('(');
            for (var i = 0; i < columns.Count; i++)
            {
                if (i > 0) sb.Append(',');
                // The row and column numbers make each name unique within the batch. Row 2, column
                // 3 gives @r2c3.
                var p = "@r" + r + "c" + i;
                sb.Append(p);
                // Şirket kolonu olan tabloda company_id, hedef şirketle değiştirilir.
                var v = i == companyChild ? (object)_companyId! : rows[r][i];
                // A C# null is sent as DBNull.Value so it is stored as SQL NULL. A NOT NULL column
                // with a DEFAULT still rejects an explicit NULL, because the default applies only
                // when the column is left out.
                cmd.Parameters.AddWithValue(p, v ?? DBNull.Value);
            }
            sb.Append(')');
        }
        // The text is set only after the loop, when every tuple and parameter is in place.
        cmd.CommandText = sb.ToString();
        // A constraint violation fails the whole statement, so none of the batch's rows are
        // written.
        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Counts only within the table's scope. A table given only by name gets its scope from the
    /// catalog lookup in ScopeFor(string).
    /// </summary>
    public async Task<long> CountAsync(string table)
    {
        using var cmd = _conn!.CreateCommand();
        // Same pattern as ClearTableAsync: the scope's WHERE text and its parameters go onto this
        // command before it runs.
        cmd.CommandText = "SELECT COUNT(*) FROM \"" + table + "\"" +
                          await MigrationCompanyScope.WhereAsync(cmd, _conn, table, ScopeFor(table));
        // SQLite returns COUNT(*) as a 64-bit integer, which Convert.ToInt64 passes through
        // unchanged.
        return Convert.ToInt64(await cmd.ExecuteScalarAsync());
    }

    /// <summary>
    /// Case-insensitive position of a column in the batch's column list. It returns -1 when the
    /// column is absent, and InsertBatchAsync reads -1 as "no company column to replace".
    /// </summary>
    private static int IndexOf(IReadOnlyList<string> columns, string name)
    {
        for (var i = 0; i < columns.Count; i++)
            if (string.Equals(columns[i], name, StringComparison.OrdinalIgnoreCase)) return i;
        return -1;
    }

    // ── incremental ──────────────────────────────────────────────────────────
    // Hedefte (şirket kapsamında) var olan birleştirme anahtarlarını döndürür.
    public async Task<IReadOnlyCollection<string>> ExistingKeysAsync(TableSpec spec, CancellationToken ct)
    {
        // Only the merge-key columns are selected, in the order spec.MergeKey lists them. Reading
        // by position below depends on that order.
        var keyCols = string.Join(",", spec.MergeKey.Select(c => $"\"{c}\""));
        using var cmd = _conn!.CreateCommand();
        // The scope is the same one ClearTableAsync and DeleteRowsAsync use, so keys outside the
        // target company's rows are not reported.
        cmd.CommandText = $"SELECT {keyCols} FROM \"{spec.Name}\"" +
                          await MigrationCompanyScope.WhereAsync(cmd, _conn, spec.Name, ScopeFor(spec), ct);
        // Ordinal comparison means keys that differ only in case or spaces count as different
        // here. Rows with the same key collapse into one entry.
        var keys = new HashSet<string>(StringComparer.Ordinal);
        using var reader = await cmd.ExecuteReaderAsync(ct);
        // One buffer is reused for every row. This works because each row is turned into a key
        // string by MigrationKey.Of before the next row overwrites the buffer.
        var buf = new object?[spec.MergeKey.Length];
        while (await reader.ReadAsync(ct))
        {
            // DB nulls become C# null before the key is built, so MigrationKey.Of never sees
            // DBNull.
            for (var i = 0; i < buf.Length; i++)
                buf[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            // MigrationKey.Of builds the key from the buffer's values in merge-key column order.
            keys.Add(MigrationKey.Of(buf));
        }
        // Returns the set even when it is empty, meaning no rows exist in scope.
        return keys;
    }

    // Verilen anahtar değerlerine uyan satırları sil — parametreli; boşluk ve büyük/küçük harf duyarsız.
    public async Task<long> DeleteRowsAsync(TableSpec spec, MigrationDeleteScope scope,
        IReadOnlyList<object?[]> values, CancellationToken ct)
    {
        // No values means nothing to match. It returns 0 without building a statement that would
        // have no key groups.
        if (values.Count == 0) return 0;
        // Which key columns to match depends on the delete scope passed in. Each values row is
        // read in this column order.
        var cols = MigrationDelete.Columns(spec, scope);
        using var cmd = _conn!.CreateCommand();
        // This is awaited before the key parameters are added, so the scope's own parameters are
        // already on the command when the $d parameters join them.
        var scopeSql = await MigrationCompanyScope.WhereAsync(cmd, _conn, spec.Name, ScopeFor(spec), ct);
        // Each column comparison trims both sides, treats NULL the same as an empty string, and
        // compares with NOCASE. For example, a stored " ab " matches "AB", and a stored NULL
        // matches "". NOCASE folds only ASCII letters, so non-ASCII letters must still match in
        // case.
        var keyPred  = MigrationDelete.KeyGroups(cols, values.Count, "$d",
            (c, p) => $"COALESCE(TRIM(\"{c}\"),'')=COALESCE(TRIM({p}),'') COLLATE NOCASE");
        // The scope text is either empty or a WHERE clause, so the key predicate is joined with
        // AND after it, or starts its own WHERE. It is wrapped in parentheses so the key groups
        // stay together under that joining.
        cmd.CommandText = "DELETE FROM \"" + spec.Name + "\""
            + (scopeSql.Length > 0 ? scopeSql + " AND " : " WHERE ") + "(" + keyPred + ")";
        // Binds one parameter for each row and column. The names come from MigrationDelete.Param
        // with the same "$d" prefix given to KeyGroups, so the placeholders in the text and the
        // bound names line up.
        for (var r = 0; r < values.Count; r++)
            for (var i = 0; i < cols.Length; i++)
            {
                // A values row shorter than the column list is padded with null. Under the
                // COALESCE comparison, that missing value matches a NULL or empty stored value.
                var v = i < values[r].Length ? values[r][i] : null;
                // Null becomes DBNull.Value, so that COALESCE in the predicate turns it into an
                // empty string.
                cmd.Parameters.AddWithValue(MigrationDelete.Param("$d", r, i), v ?? DBNull.Value);
            }
        // Returns how many rows SQLite reports as deleted.
        return await cmd.ExecuteNonQueryAsync(ct);
    }

    /// <summary>
    /// Runs a statement that needs no parameters and returns no result. It serves the schema DDL
    /// and the write probe.
    /// </summary>
    private async Task Exec(string sql)
    {
        using var cmd = _conn!.CreateCommand();
        cmd.CommandText = sql;
        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Can be called more than once. After the first call _conn is null, so later calls do nothing,
    /// and any table method would fail until OpenAsync runs again.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Disposing the SqliteConnection closes it.
        if (_conn is not null) await _conn.DisposeAsync();
        // Clearing the field marks the target as closed, and it lets a repeated DisposeAsync skip
        // the dispose.
        _conn = null;
    }

    /// <summary>
    /// Literal bir MySQL şemasını SQLite CREATE TABLE ifadelerine çevirir: INDEX/KEY satırları atlanır,
    /// UNIQUE KEY tablo seviyesinde UNIQUE kısıtı olur, AUTO_INCREMENT kaldırılır
    /// (<c>INT AUTO_INCREMENT PRIMARY KEY</c> → <c>INTEGER PRIMARY KEY</c>).
    /// </summary>
    internal static IEnumerable<string> TranslateSchema(string mySqlSchema)
    {
        // DataLite.SplitStatements cuts the schema into separate statements. Each one is
        // translated on its own and returned lazily, so each CREATE is produced only as
        // CreateSchemaAsync's loop asks for it.
        foreach (var rawStmt in DataLite.SplitStatements(mySqlSchema))
        {
            // Blank fragments are skipped, such as whitespace that may follow the last terminator.
            var stmt = rawStmt.Trim();
            if (stmt.Length == 0) continue;

            // kolon listesi: (…) aralığını bulup satırlara böl
            var lines = stmt.Replace("\r", "").Split('\n');
            // Stays null until the CREATE TABLE line is seen. Lines before it skip the name
            // parsing but still go through the column path below.
            string? table = null;
            // Collects the translated column and constraint lines in order. They are later joined
            // with ",\n".
            var cols = new System.Collections.Generic.List<string>();

            // Şema satır başına bir kolon/kısıt içerir; bu yüzden satır-satır temizleme yeterli.
            foreach (var raw in lines)
            {
                // Trimming lets the prefix checks below work whatever the indentation.
                var ln = raw.Trim();
                // Empty lines inside the column list produce nothing.
                if (ln.Length == 0) continue;

                // Only the first CREATE TABLE line of a statement sets the table name. The rest of
                // that line, the opening parenthesis, needs no output because the builder writes
                // its own.
                if (table is null && ln.StartsWith("CREATE TABLE", StringComparison.OrdinalIgnoreCase))
                {
                    // CREATE TABLE IF NOT EXISTS "Tbl" (  VE  CREATE TABLE "Tbl" (  biçimleri: her ikisini de destekle
                    var exists = ln.IndexOf("EXISTS", StringComparison.OrdinalIgnoreCase);
                    // Takes the text after EXISTS, or after CREATE TABLE when there is no IF NOT
                    // EXISTS, and turns "(" into a space. It then keeps the first word. For
                    // "CREATE TABLE IF NOT EXISTS OrderLines (", this yields "OrderLines".
                    table = ((exists >= 0 ? ln[(exists + "EXISTS".Length)..] : ln[("CREATE TABLE".Length)..])
                             .Replace("(", " ").Trim().Split(new[]{' ','\t'})).First();
                    // The name is quoted again when the output statement is written, so the name
                    // line itself is not copied.
                    continue;
                }
                // The closing line also holds MySQL table options such as ENGINE and CHARSET.
                // Stopping here drops them, and SQLite would reject them.
                if (ln.StartsWith(")")) break;

                // Secondary indexes, plain or KEY-named, are left out. The SQLite tables therefore
                // have no lookup indexes beyond their primary and UNIQUE keys.
                if (ln.StartsWith("INDEX ", StringComparison.OrdinalIgnoreCase) ||
                    ln.StartsWith("KEY ", StringComparison.OrdinalIgnoreCase)) continue; // INDEX satırları yok sayılıyor
                // The trailing comma is removed because the builder puts its own separators
                // between entries. The last column line in the MySQL text has no comma, and the
                // others do.
                var entry = ln.TrimEnd().TrimEnd(',').Trim();
                // A line that was only a comma ends up empty and is skipped.
                if (entry.Length == 0) continue;

                // MySQL "UNIQUE KEY `name` (cols)" → SQLite tablo-seviye UNIQUE constraint
                if (entry.StartsWith("UNIQUE KEY ", StringComparison.OrdinalIgnoreCase))
                {
                    // Keeps everything from the first parenthesis, which drops the MySQL key name.
                    // For example, "UNIQUE KEY uk_so_shipment (tenant_id, shipment_no)" becomes
                    // "UNIQUE (tenant_id, shipment_no)".
                    var paren = entry.IndexOf('(');
                    // A UNIQUE KEY line with no column list is dropped.
                    if (paren >= 0) cols.Add("    UNIQUE " + entry[paren..].Trim());
                    // The unique line is already handled, so TransformColumn is not applied to it.
                    continue;
                }
                // Column definitions and PRIMARY KEY lines are kept mostly as written. SQLite maps
                // types such as VARCHAR, DOUBLE, TINYINT, LONGBLOB and DATETIME to its own storage
                // classes and does not enforce the lengths. Backtick-quoted names like `type` are
                // also accepted by SQLite. Comment lines that reach here remain SQL line comments,
                // so any separator comma placed after them falls inside the comment.
                cols.Add("    " + TransformColumn(entry));
            }

            // A fragment with no CREATE TABLE line, or with no columns, produces no statement.
            if (table is null || cols.Count == 0) continue;

            var b = new StringBuilder();
            // The output always uses IF NOT EXISTS, so CreateSchemaAsync can run against a
            // database that already has some of these tables.
            b.Append($"CREATE TABLE IF NOT EXISTS \"{table}\" (\n");
            b.Append(string.Join(",\n", cols));
            b.Append("\n)");
            // Produces one complete statement per table. Nothing is executed here; the caller runs
            // each string.
            yield return /*lang=sqlite-sql*/ b.ToString();
        }
    }

    /// <summary>
    /// Rewrites MySQL auto-increment syntax for SQLite. "id INT AUTO_INCREMENT PRIMARY KEY" becomes
    /// "id INTEGER PRIMARY KEY". The exact type name INTEGER matters: only then does the column
    /// become SQLite's rowid, which is filled in automatically when NULL or nothing is inserted.
    /// </summary>
    private static string TransformColumn(string entry)
    {
        // The full phrase is replaced first so the key gets the rowid form. Removing
        // AUTO_INCREMENT alone would leave "INT PRIMARY KEY", which SQLite does not treat as a
        // rowid alias.
        entry = ReplaceCi(entry, "INT AUTO_INCREMENT PRIMARY KEY", "INTEGER PRIMARY KEY");
        // Removes any AUTO_INCREMENT left in other forms. SQLite accepts AUTOINCREMENT only right
        // after INTEGER PRIMARY KEY, so the MySQL keyword cannot stay.
        entry = ReplaceCi(entry, "AUTO_INCREMENT", "");
        // Halves runs of spaces, which tidies up the gap left by a removal. Any spacing left over
        // makes no difference to SQLite.
        return entry.Replace("  ", " ").Trim();
    }

    /// <summary>
    /// Case-insensitive replace of every occurrence, since string.Replace with a comparison type is
    /// not used here.
    /// </summary>
    private static string ReplaceCi(string input, string search, string replacement)
    {
        // The next search starts just after the inserted text, so the replacement is never scanned
        // again. That matters when the replacement contains the search text. When it is empty, as
        // for AUTO_INCREMENT, the search resumes at the same position.
        for (var i = input.IndexOf(search, StringComparison.OrdinalIgnoreCase);
             i >= 0;
             i = input.IndexOf(search, i + replacement.Length, StringComparison.OrdinalIgnoreCase))
            input = input[..i] + replacement + input[(i + search.Length)..];
        // Returns the input unchanged when the search text does not occur.
        return input;
    }
}
