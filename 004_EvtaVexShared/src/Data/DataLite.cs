/*
 * Holds the database schema texts and shared constants for the partial class DataLite. It has
 * three SQL scripts. One builds the SQLite tables for companies, users, roles, refresh tokens,
 * permissions, audit logs and AI token accounting. A MySQL script builds the business tables,
 * which are scoped by tenant and company. A small SQLite script builds local scratch tables for
 * loading and barcode scanning. Alongside them sit a quantity tolerance, reusable column
 * fragments, column names for tenant and company scoping, a delete limit, a schema version with
 * its marker table name, and a static error callback. Every script is a plain string constant.
 */
using System;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace EvtaVex.Shared.Data
{
    public partial class DataLite
    {
        /// <summary>
        /// SQLite script for identity, audit and AI token data. Each statement is CREATE ... IF NOT
        /// EXISTS or INSERT OR IGNORE, so the whole script can run again on an existing file
        /// without error. On a database that already exists, an edited or added column does not
        /// change the table; only new files get it. The seeds have the same limit: a rerun skips
        /// 'SMALL' because PackageCode is its key, so changing its 4.99 price here leaves a stored
        /// row at 4.99. Likewise a changed role description never reaches an existing Roles row,
        /// because RoleName is UNIQUE.
        /// </summary>
        private const string AuthSqliteSchema = @"
        CREATE TABLE IF NOT EXISTS Companies (
            CompanyId    TEXT PRIMARY KEY,
            CompanyName  TEXT NOT NULL,
            TaxNumber    TEXT,
            ContactEmail TEXT NOT NULL,
            ContactPhone TEXT,
            Address      TEXT,
            Country      TEXT DEFAULT 'TR',
            IsActive     INTEGER NOT NULL DEFAULT 1,
            CreatedAt    TEXT NOT NULL,
            UpdatedAt    TEXT,
            LogoUrl      TEXT
        );
        CREATE INDEX IF NOT EXISTS idx_Companies_Email ON Companies (ContactEmail);

        -- Abonelik/plan/ödeme tabloları kaldırıldı: entitlement artık merkezi lisans
        -- JWT'sinden gelir (bkz. EntitlementService / LicenseVerifier).

        CREATE TABLE IF NOT EXISTS Roles (
            RoleId          INTEGER PRIMARY KEY AUTOINCREMENT,
            RoleName        TEXT NOT NULL UNIQUE,
            RoleDescription TEXT,
            IsSystem        INTEGER NOT NULL DEFAULT 0
        );

        CREATE TABLE IF NOT EXISTS AppUsers (
            UserId              TEXT PRIMARY KEY,
            CompanyId           TEXT,
            Email               TEXT NOT NULL,
            NormalizedEmail     TEXT NOT NULL,
            UserName            TEXT NOT NULL,
            NormalizedUserName  TEXT NOT NULL,
            FirstName           TEXT NOT NULL DEFAULT '',
            LastName            TEXT NOT NULL DEFAULT '',
            PasswordHash        TEXT NOT NULL,
            PhoneNumber         TEXT,
            RoleName            TEXT NOT NULL DEFAULT 'CompanyUser',
            IsActive            INTEGER NOT NULL DEFAULT 1,
            EmailConfirmed      INTEGER NOT NULL DEFAULT 0,
            AccessFailedCount   INTEGER NOT NULL DEFAULT 0,
            LockoutEnd          TEXT,
            LockoutEnabled      INTEGER NOT NULL DEFAULT 1,
            SecurityStamp       TEXT NOT NULL,
            ConcurrencyStamp    TEXT NOT NULL,
            CreatedAt           TEXT NOT NULL,
            UpdatedAt           TEXT,
            LastLoginAt         TEXT,
            PhotoUrl            TEXT,
            -- D18: yönetici sıfırlaması TEK KULLANIMLIKTIR. 1 = kullanıcı ilk girişte şifresini
            -- değiştirmeden devam edemez. Böylece yöneticinin seçtiği değer operatörün kalıcı
            -- şifresi olamaz; yönetici erişimi geri verir, kimliği devralmaz.
            MustChangePassword  INTEGER NOT NULL DEFAULT 0,
            FOREIGN KEY (CompanyId) REFERENCES Companies(CompanyId)
        );
        CREATE INDEX IF NOT EXISTS idx_AppUsers_NormalizedEmail    ON AppUsers (NormalizedEmail);
        CREATE INDEX IF NOT EXISTS idx_AppUsers_NormalizedUserName ON AppUsers (NormalizedUserName);
        CREATE INDEX IF NOT EXISTS idx_AppUsers_CompanyId          ON AppUsers (CompanyId);

        -- D18: kimlik olaylarının yerel izi. Bugün tek olay 'admin-password-reset'; sıfırlama
        -- sessizce kimliğe bürünmeye dönüşmesin diye kayıt şart. Yalnız EKLENİR.
        CREATE TABLE IF NOT EXISTS AuthAuditLog (
            AuditId      INTEGER PRIMARY KEY AUTOINCREMENT,
            EventType    TEXT NOT NULL,
            ActorUserId  TEXT NOT NULL,
            TargetUserId TEXT,
            CompanyId    TEXT,
            Detail       TEXT,
            CreatedAt    TEXT NOT NULL
        );
        CREATE INDEX IF NOT EXISTS idx_AuthAudit_CreatedAt ON AuthAuditLog (CreatedAt);
        CREATE INDEX IF NOT EXISTS idx_AuthAudit_Target    ON AuthAuditLog (TargetUserId);

        CREATE TABLE IF NOT EXISTS RefreshTokens (
            TokenId     TEXT PRIMARY KEY,
            UserId      TEXT NOT NULL,
            Token       TEXT NOT NULL UNIQUE,
            ExpiresAt   TEXT NOT NULL,
            CreatedAt   TEXT NOT NULL,
            RevokedAt   TEXT,
            ReplacedBy  TEXT,
            CreatedByIp TEXT,
            FOREIGN KEY (UserId) REFERENCES AppUsers(UserId)
        );
        CREATE INDEX IF NOT EXISTS idx_RefreshTokens_Token  ON RefreshTokens (Token);
        CREATE INDEX IF NOT EXISTS idx_RefreshTokens_UserId ON RefreshTokens (UserId);

        CREATE TABLE IF NOT EXISTS UserPermissions (
            PermissionId INTEGER PRIMARY KEY AUTOINCREMENT,
            UserId       TEXT NOT NULL,
            Module       TEXT NOT NULL,
            Permission   TEXT NOT NULL,
            FOREIGN KEY (UserId) REFERENCES AppUsers(UserId),
            UNIQUE (UserId, Module, Permission)
        );
        CREATE INDEX IF NOT EXISTS idx_UserPermissions_UserId ON UserPermissions (UserId);

        -- Sayfa yetkilendirmesi (red listesi). Satır YOKSA tüm sayfalar açıktır — varsayılan bu.
        -- İzin listesi olsaydı ürüne eklenen her yeni sayfa herkese KAPALI doğardı.
        -- PageKey = rota href'i (NavRoutes.All); gösterge paneli için BOŞ STRING — meşru anahtar,
        -- ""kısıt yok"" demek değil.
        -- KAYNAK alsanex.com'dur (license_page_denials, Hesabım → Ekip). Burası yerel aynadır;
        -- iki şema arasında parite için duruyor. Cihaz-yerel kurulumda koltuk modeli olmadığı için
        -- bugün satır oluşmaz ve boş tablo ""kısıt yok"" olarak okunur.
        CREATE TABLE IF NOT EXISTS UserPageDenials (
            DenialId  INTEGER PRIMARY KEY AUTOINCREMENT,
            UserId    TEXT NOT NULL,
            PageKey   TEXT NOT NULL,
            DeniedAt  TEXT NOT NULL,
            DeniedBy  TEXT,
            FOREIGN KEY (UserId) REFERENCES AppUsers(UserId),
            UNIQUE (UserId, PageKey)
        );
        CREATE INDEX IF NOT EXISTS idx_UserPageDenials_UserId ON UserPageDenials (UserId);

        -- Dışa aktarma denetim kaydı: ""kim, ne zaman, hangi veriyi dışarı çıkardı"" (red dahil).
        -- İş tablosu değildir ve LocalDataWipe.KeepTables içindedir — dışa aktarmayı yapan kişi
        -- ""Verileri Sil"" ile kendi izini temizleyememeli. Merkezî modda dosya tüm tenant'lar için
        -- ortak olduğundan okuma DAİMA TenantId/CompanyId yüklemiyle yapılır (ExportAuditStore).
        -- Saklama 90 gün — gizlilik politikasındaki denetim kaydı süresiyle aynı.
        CREATE TABLE IF NOT EXISTS ExportAuditLog (
            LogId      INTEGER PRIMARY KEY AUTOINCREMENT,
            TenantId   TEXT NOT NULL DEFAULT '',
            CompanyId  TEXT NOT NULL DEFAULT '',
            UserId     TEXT NOT NULL,
            UserEmail  TEXT NOT NULL DEFAULT '',
            Scope      TEXT NOT NULL,
            Outcome    TEXT NOT NULL,
            RowCount   INTEGER NOT NULL DEFAULT 0,
            CreatedAt  TEXT NOT NULL
        );
        CREATE INDEX IF NOT EXISTS idx_ExportAuditLog_Tenant  ON ExportAuditLog (TenantId, LogId);
        CREATE INDEX IF NOT EXISTS idx_ExportAuditLog_Company ON ExportAuditLog (CompanyId, LogId);

        CREATE TABLE IF NOT EXISTS UserAiWallets (
            UserId                     TEXT PRIMARY KEY,
            CompanyId                  TEXT NOT NULL,
            PeriodStart                TEXT NOT NULL,
            PeriodEnd                  TEXT NOT NULL,
            MonthlyInputTokensUsed     INTEGER NOT NULL DEFAULT 0,
            MonthlyOutputTokensUsed    INTEGER NOT NULL DEFAULT 0,
            ExtraInputTokens           INTEGER NOT NULL DEFAULT 0,
            ExtraOutputTokens          INTEGER NOT NULL DEFAULT 0,
            UpdatedAt                  TEXT NOT NULL,
            FOREIGN KEY (UserId) REFERENCES AppUsers(UserId)
        );

        CREATE TABLE IF NOT EXISTS AiTokenTransactions (
            TransactionId        TEXT PRIMARY KEY,
            UserId               TEXT NOT NULL,
            CompanyId            TEXT NOT NULL,
            TransactionType      TEXT NOT NULL,
            Model                TEXT,
            InputTokens          INTEGER NOT NULL DEFAULT 0,
            OutputTokens         INTEGER NOT NULL DEFAULT 0,
            CacheReadTokens      INTEGER NOT NULL DEFAULT 0,
            CacheCreationTokens  INTEGER NOT NULL DEFAULT 0,
            CostUsd              REAL,
            PackageCode          TEXT,
            ExternalRef          TEXT,
            CreatedAt            TEXT NOT NULL,
            FOREIGN KEY (UserId) REFERENCES AppUsers(UserId)
        );
        CREATE INDEX IF NOT EXISTS idx_AiTx_UserId ON AiTokenTransactions (UserId);
        CREATE INDEX IF NOT EXISTS idx_AiTx_CreatedAt ON AiTokenTransactions (CreatedAt);

        CREATE TABLE IF NOT EXISTS AiTokenPackages (
            PackageCode    TEXT PRIMARY KEY,
            PackageName    TEXT NOT NULL,
            InputTokens    INTEGER NOT NULL,
            OutputTokens   INTEGER NOT NULL,
            PriceUsd       REAL NOT NULL,
            IsActive       INTEGER NOT NULL DEFAULT 1
        );

        INSERT OR IGNORE INTO Roles (RoleName,RoleDescription,IsSystem) VALUES
            ('SystemAdmin','Platform administrator',1),
            ('CompanyAdmin','Company owner / manager',1),
            ('CompanyUser','Standard employee',1),
            ('Viewer','Read-only access',1);

        INSERT OR IGNORE INTO AiTokenPackages (PackageCode,PackageName,InputTokens,OutputTokens,PriceUsd,IsActive) VALUES
            ('MSG100', '100 Message Pack', 200000,    60000,  1.00, 1),
            ('SMALL',  'Small Pack',   500000,   150000, 4.99, 1),
            ('MEDIUM', 'Medium Pack', 2000000,   600000, 14.99, 1),
            ('LARGE',  'Large Pack', 10000000,  3000000, 59.99, 1);
    ";
        /// <summary>
        /// Tolerance of one millionth for quantities, which both schemas store as floating DOUBLE
        /// or REAL. An exact check fails on ordinary sums: 0.1 + 0.2 gives 0.30000000000000004, so
        /// == 0.3 is false. The difference of about 4e-17 is far inside 1e-6, so the two count as
        /// equal under this tolerance. Because the constant is private, only DataLite's own parts
        /// can see it.
        /// </summary>
        private const double QtyEpsilon = 1e-6;

        /// <summary>
        /// Public static field, so one delegate is shared by every DataLite instance and every
        /// thread. It is null until some code assigns it, so any call through it needs a null check
        /// such as ?.Invoke. Because it is a field and not an event, outside code can also invoke
        /// or clear it. Assigning with = drops any handler already attached, while += chains the
        /// new handler onto the existing ones.
        /// </summary>
        public static Action<string, Exception> OnUnexpectedError;

        /// <summary>
        /// Column definitions in SQLite syntax for the ten soft-delete and audit columns. They
        /// mirror the trailing columns of the MySQL business tables. The text starts with a newline
        /// and has no trailing comma, so when spliced into a CREATE TABLE it must follow a comma
        /// and come last, or be followed by one. created_at defaults to datetime('now'); SQLite
        /// needs the parentheses around an expression default, and the value is UTC text in the
        /// form YYYY-MM-DD HH:MM:SS. The MySQL tables instead default created_at to '', so the two
        /// stores differ when an insert omits it.
        /// </summary>
        private const string AuditCols = @"
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1";

        /// <summary>
        /// Twelve FileObjects column names, in the order they appear in that table, ready for a
        /// SELECT list. The list leaves out tenant_id, created_at and the update, delete and
        /// row_version columns, so a read through it does not return them. Any code that reads
        /// results by position depends on this order, so inserting a name in the middle shifts
        /// every later index.
        /// </summary>
        private const string FileCols = @"id, sha256, storage_key, kind, mime, size_bytes, width, height, provider, bucket, company_id, created_by_user_id";

        /// <summary>
        /// Name of the tenant scoping column. Every MySQL business table puts it first in its
        /// primary key and in its secondary indexes, so a filter on it can use those indexes.
        /// file_blobs has no such column; there the tenant appears only inside obj_key. The SQLite
        /// tables in LocalTmpSchema also lack it.
        /// </summary>
        private const string TenantColumn = "tenant_id";
        /// <summary>
        /// Name of the company scoping column, in snake_case. It matches the MySQL tables, the
        /// AuditCols fragment and the local tmp tables. The auth tables in AuthSqliteSchema spell
        /// it CompanyId instead. SQLite matches column names without regard to case, so a predicate
        /// built from this name resolves there only through that case folding.
        /// </summary>
        private const string CompanyColumn = "company_id";

        /// <summary>
        /// Private compile-time constant, visible only within DataLite's parts. Its value is
        /// inlined at every use when compiled.
        /// </summary>
        private const int MaxDeleteKeys = 200;

        /// <summary>
        /// Schema revision number, paired with SchemaMarkerTable. MySqlSchema creates tables only
        /// with IF NOT EXISTS, so columns added to that script never reach a database that already
        /// has the table. This number is the only value here that tells one schema revision from
        /// another. It is a public const, so assemblies that reference it compile the value 2 into
        /// their own code; they keep the old number until they are rebuilt.
        /// </summary>
        public const int ExpectedSchemaVersion = 2;
        /// <summary>
        /// Name of the table that records the schema marker; the leading underscore keeps it apart
        /// from the business table names. None of the three scripts here creates it. Like
        /// ExpectedSchemaVersion, it is a public const, so its value is compiled into every
        /// assembly that uses it.
        /// </summary>
        public const string SchemaMarkerTable = "_alsanex_schema";
        /// <summary>
        /// MySQL script for the tenant database, with every table built through CREATE TABLE IF NOT
        /// EXISTS. Dates are VARCHAR(32) text and created_at defaults to '', so inserts must supply
        /// their own timestamps. The key choices differ by table. StockCards, Customers,
        /// CompanyBranches and Carriers key on tenant, code and company, so product 'P1' may exist
        /// once for company A and again for company B. ShipmentOrders, LoadingOrders, Invoices and
        /// DespatchNotes are unique on tenant and number only, so one number cannot repeat across
        /// companies in a tenant. MySQL treats -- as a comment only when whitespace follows it, so
        /// new SQL comments in this script need that space.
        /// </summary>
        public const string MySqlSchema = @"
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
-- burası salt gösterim; kimlik doğrulama alsanex.com session-token'ıdır. Parola/hash TUTULMAZ.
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
";

        private const string LocalTmpSchema = @"
CREATE TABLE IF NOT EXISTS tmp_loading (
    tmp_no TEXT NOT NULL, line_no INTEGER NOT NULL, tmp_code TEXT NOT NULL DEFAULT '',
    company_id TEXT NOT NULL DEFAULT '', notes TEXT NOT NULL DEFAULT '',
    shipment_no TEXT NOT NULL DEFAULT '', shipment_line INTEGER NOT NULL DEFAULT 0,
    order_no TEXT NOT NULL DEFAULT '', order_line INTEGER NOT NULL DEFAULT 0,
    customer_name TEXT NOT NULL DEFAULT '', product_code TEXT NOT NULL DEFAULT '',
    product_name TEXT NOT NULL DEFAULT '', shipment_qty REAL NOT NULL DEFAULT 0,
    shipment_pkg_qty INTEGER NOT NULL DEFAULT 0, pkg_per_unit INTEGER NOT NULL DEFAULT 0,
    total_pkg_qty INTEGER NOT NULL DEFAULT 0, scanned_qty INTEGER NOT NULL DEFAULT 0,
    created_by_user_id TEXT NOT NULL DEFAULT '', created_at TEXT NOT NULL DEFAULT '',
    updated_by_user_id TEXT NOT NULL DEFAULT '', updated_at TEXT NOT NULL DEFAULT '',
    PRIMARY KEY (tmp_no, line_no)
);
CREATE TABLE IF NOT EXISTS tmp_barcodes (
    tmp_no TEXT NOT NULL, order_no TEXT NOT NULL DEFAULT '', order_line INTEGER NOT NULL DEFAULT 0,
    unit_qty_seq INTEGER NOT NULL DEFAULT 0, pkg_seq INTEGER NOT NULL DEFAULT 0,
    barcode_number TEXT NOT NULL DEFAULT '', is_scanned INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (tmp_no, order_no, order_line, unit_qty_seq, pkg_seq)
);";
    }
}
