/*
 * Prepares the database schema and returns the string "SUCCESS", or the message of the exception
 * that stopped it, so callers compare the result text instead of catching exceptions. When the
 * central MySQL database is selected, the whole job goes to CreateMySqlDataIfNotExists. Otherwise
 * it opens one local connection and runs three phases in a fixed order: a batch of CREATE TABLE /
 * CREATE INDEX IF NOT EXISTS statements, then INSERT OR IGNORE seed rows for roles and AI token
 * packages, then a list of ALTER TABLE statements run one by one with their errors ignored.
 * Seeding and altering need the tables from the first phase. Running it again leaves existing
 * tables and seeded rows as they are, except for columns the ALTER list can still add or drop.
 */
using System;
using ClosedXML.Excel;
using Microsoft.JSInterop;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using SkiaSharp;
using System.Data.Common;
using System.IO.Compression;
using MySqlConnector;
using Alsanex.Storage;
using Alsanex.Storage.MySql;
using System.Security.Cryptography;
using ZXing;

namespace EvtaVex.Shared.Data
{
    public partial class DataLite
    {
        /// <summary>
        /// Veritabanı şemasını hazırlar. Merkezî DB (MySQL) kullanılıyorsa o yola yönlendirir; aksi hâlde
        /// yerel tabloları IF NOT EXISTS ile oluşturur, başlangıç verilerini ekler ve ek-kolon migration'larını
        /// hata yoksayarak çalıştırır. Başarıda "SUCCESS", hatada hata mesajını döndürür.
        /// </summary>
        public static string CreateDataIfNotExists()
        {
            // The scope from BeginWriteScope is declared with a using declaration before any
            // branch. It therefore stays held until the method returns on every path: the MySQL
            // hand-off, the SUCCESS return and the error return. It is disposed only after the
            // connection below, because using declarations are disposed in reverse order of
            // declaration. Any change that moves schema work outside this method, or makes part of
            // it asynchronous, would run that work outside the scope.
            using var writeScope = BeginWriteScope();
            // In MySQL mode nothing below runs. No local connection is opened, no local table is
            // created, and the return value is whatever CreateMySqlDataIfNotExists returns. Schema
            // changes made only in the SQLite batch below do not reach that path. The table
            // comments inside the batch say the local and central schemas are kept in step so rows
            // can be copied between them, so a column added here also has to be added on the MySQL
            // side.
            if (IsMySQL)
                return CreateMySqlDataIfNotExists();
            // The try covers connection creation, opening, the table batch and the seed batch. Any
            // exception from these ends the method with ex.Message instead of SUCCESS. Migration
            // errors never get this far, because each one is caught inside its own loop step. No
            // transaction is opened in this method, so work that finished before a failure stays
            // in the database. For example, tables created before a failing statement in the batch
            // remain, and the next call skips them because of IF NOT EXISTS.
            try
            {
                using DbConnection conn = CreateConnection();
                // The connection must be open before NewCmd commands run on it. The same open
                // connection is shared by all three phases: table creation, seeding and every
                // migration command. It is disposed when the method returns, through the using
                // declaration above, whether the result is SUCCESS or an error message.
                conn.Open();
                // One command holds the whole schema as semicolon-separated statements in SQLite
                // syntax: AUTOINCREMENT, datetime('now') defaults and IF NOT EXISTS on indexes. IF
                // NOT EXISTS only skips existing objects and never changes them, so a column added
                // to a CREATE here reaches existing databases only through the migration list
                // further down. Most business tables share the trailing block of company_id,
                // created/updated/deleted user and time, is_deleted, source_module and
                // row_version. Those tables are indexed on (company_id, is_deleted), which fits
                // queries filtering one company's rows that are not soft-deleted.
                using (DbCommand cmd = NewCmd(@"
                    -- ─── ORDER LINES (was: PaketBilgileri) ───────────────────────────
                    CREATE TABLE IF NOT EXISTS OrderLines (
                        order_no            TEXT NOT NULL,
                        order_line          INTEGER NOT NULL,
                        customer_code       TEXT NOT NULL DEFAULT '',
                        product_code        TEXT NOT NULL DEFAULT '',
                        quantity            REAL NOT NULL DEFAULT 0,
                        quantity2           REAL NOT NULL DEFAULT 0,
                        unit1               TEXT DEFAULT '',
                        unit2               TEXT DEFAULT '',
                        pkg_per_unit        INTEGER NOT NULL DEFAULT 0,
                        branch_code         TEXT DEFAULT '',
                        shipped_qty         REAL DEFAULT 0,
                        loaded_qty          REAL DEFAULT 0,
                        is_produced         INTEGER DEFAULT 0,
                        po_no               TEXT DEFAULT '',
                        unit_price          REAL DEFAULT 0,
                        price_currency      TEXT DEFAULT 'USD',
                        description         TEXT DEFAULT '',
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1,
                        PRIMARY KEY (order_no, order_line)
                    );
                    CREATE INDEX IF NOT EXISTS idx_ol_customer_code  ON OrderLines (customer_code);
                    CREATE INDEX IF NOT EXISTS idx_ol_shipped        ON OrderLines (shipped_qty, quantity);
                    CREATE INDEX IF NOT EXISTS idx_ol_company        ON OrderLines (company_id, is_deleted);

                    -- ─── SHIPMENT ORDERS (was: SevkEmriMaster) ───────────────────────
                    CREATE TABLE IF NOT EXISTS ShipmentOrders (
                        id                  INTEGER PRIMARY KEY AUTOINCREMENT,
                        shipment_no         TEXT NOT NULL UNIQUE,
                        created_date        TEXT,
                        customer_code       TEXT DEFAULT '',
                        branch_code         TEXT DEFAULT '',
                        shipment_date       TEXT,
                        notes               TEXT DEFAULT '',
                        total_shipment_qty  REAL DEFAULT 0,
                        total_loaded_qty    REAL DEFAULT 0,
                        total_net_weight    REAL DEFAULT 0,
                        total_gross_weight  REAL DEFAULT 0,
                        total_cbm           REAL DEFAULT 0,
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1
                    );
                    CREATE INDEX IF NOT EXISTS idx_so_shipment_no    ON ShipmentOrders (shipment_no);
                    CREATE INDEX IF NOT EXISTS idx_so_company        ON ShipmentOrders (company_id, is_deleted);

                    -- ─── SHIPMENT ORDER LINES (was: SevkEmriDetay) ───────────────────
                    CREATE TABLE IF NOT EXISTS ShipmentOrderLines (
                        shipment_no         TEXT NOT NULL,
                        shipment_line       INTEGER NOT NULL,
                        order_no            TEXT DEFAULT '',
                        order_line          INTEGER DEFAULT 0,
                        customer_code       TEXT DEFAULT '',
                        branch_code         TEXT DEFAULT '',
                        product_code        TEXT DEFAULT '',
                        shipment_qty        REAL DEFAULT 0,
                        loaded_qty          REAL DEFAULT 0,
                        shipment_pkg_qty    INTEGER DEFAULT 0,
                        pkg_per_unit        INTEGER DEFAULT 0,
                        total_pkg_qty       INTEGER DEFAULT 0,
                        notes               TEXT DEFAULT '',
                        image_path          TEXT DEFAULT '',
                        net_weight          REAL DEFAULT 0,
                        gross_weight        REAL DEFAULT 0,
                        cbm                 REAL DEFAULT 0,
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1,
                        PRIMARY KEY (shipment_no, shipment_line)
                    );
                    CREATE INDEX IF NOT EXISTS idx_sol_shipment_no ON ShipmentOrderLines (shipment_no);
                    CREATE INDEX IF NOT EXISTS idx_sol_order       ON ShipmentOrderLines (order_no, order_line);
                    CREATE INDEX IF NOT EXISTS idx_sol_company     ON ShipmentOrderLines (company_id, is_deleted);

                    -- ─── LOADING ORDERS (was: YuklemeEmriMaster) ─────────────────────
                    CREATE TABLE IF NOT EXISTS LoadingOrders (
                        id                  INTEGER PRIMARY KEY AUTOINCREMENT,
                        loading_no          TEXT NOT NULL UNIQUE,
                        shipment_no         TEXT DEFAULT '',
                        created_date        TEXT,
                        customer_code       TEXT DEFAULT '',
                        branch_code         TEXT DEFAULT '',
                        loading_date        TEXT,
                        total_net_weight    REAL DEFAULT 0,
                        total_gross_weight  REAL DEFAULT 0,
                        total_cbm           REAL DEFAULT 0,
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1
                    );
                    CREATE INDEX IF NOT EXISTS idx_lo_loading_no   ON LoadingOrders (loading_no);
                    CREATE INDEX IF NOT EXISTS idx_lo_shipment_no  ON LoadingOrders (shipment_no);
                    CREATE INDEX IF NOT EXISTS idx_lo_company      ON LoadingOrders (company_id, is_deleted);

                    -- ─── LOADING ORDER LINES (was: YuklemeEmriDetay) ─────────────────
                    CREATE TABLE IF NOT EXISTS LoadingOrderLines (
                        loading_no          TEXT NOT NULL,
                        loading_line        INTEGER NOT NULL,
                        shipment_no         TEXT DEFAULT '',
                        shipment_line       INTEGER DEFAULT 0,
                        customer_code       TEXT DEFAULT '',
                        branch_code         TEXT DEFAULT '',
                        shipment_qty        REAL DEFAULT 0,
                        loaded_qty          REAL DEFAULT 0,
                        despatched_qty      REAL DEFAULT 0,
                        loading_pkg_qty     INTEGER DEFAULT 0,
                        pkg_per_unit        INTEGER DEFAULT 0,
                        total_pkg_qty       INTEGER DEFAULT 0,
                        notes               TEXT DEFAULT '',
                        image_path          TEXT DEFAULT '',
                        net_weight          REAL DEFAULT 0,
                        gross_weight        REAL DEFAULT 0,
                        cbm                 REAL DEFAULT 0,
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1,
                        PRIMARY KEY (loading_no, loading_line)
                    );
                    CREATE INDEX IF NOT EXISTS idx_lol_loading_no  ON LoadingOrderLines (loading_no);
                    CREATE INDEX IF NOT EXISTS idx_lol_shipment_no ON LoadingOrderLines (shipment_no);
                    CREATE INDEX IF NOT EXISTS idx_lol_company     ON LoadingOrderLines (company_id, is_deleted);

                    -- ─── BARCODES ─────────────────────────────────────────────────────
                    CREATE TABLE IF NOT EXISTS Barcodes (
                        barcode_no          TEXT PRIMARY KEY,
                        shipment_no         TEXT DEFAULT '',
                        shipment_line       INTEGER DEFAULT 0,
                        order_no            TEXT DEFAULT '',
                        order_line          INTEGER DEFAULT 0,
                        product_code        TEXT DEFAULT '',
                        order_qty           REAL DEFAULT 0,
                        pkg_per_unit        INTEGER DEFAULT 0,
                        unit_qty_seq        INTEGER DEFAULT 0,
                        pkg_seq             INTEGER DEFAULT 0,
                        is_loaded           INTEGER DEFAULT 0,
                        is_scanned          INTEGER DEFAULT 0,
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1
                    );
                    CREATE INDEX IF NOT EXISTS idx_bc_shipment_no  ON Barcodes (shipment_no);
                    CREATE INDEX IF NOT EXISTS idx_bc_order        ON Barcodes (order_no, order_line);
                    CREATE INDEX IF NOT EXISTS idx_bc_company      ON Barcodes (company_id, is_loaded);

                    -- ─── STOCK CARDS ──────────────────────────────────────────────────
                    CREATE TABLE IF NOT EXISTS StockCards (
                        product_code        TEXT NOT NULL,
                        product_name        TEXT NOT NULL DEFAULT '',
                        product_name_norm   TEXT NOT NULL DEFAULT '',
                        model               TEXT DEFAULT '',
                        image_path          TEXT DEFAULT '',
                        guide_path          TEXT DEFAULT '',
                        type                TEXT DEFAULT '',
                        unit_price          REAL DEFAULT 0,
                        price_currency      TEXT DEFAULT 'USD',
                        dim_width           REAL DEFAULT 0,
                        dim_length          REAL DEFAULT 0,
                        dim_height          REAL DEFAULT 0,
                        dim_unit            TEXT DEFAULT 'cm',
                        hs_code             TEXT DEFAULT '',
                        pkg_per_unit        INTEGER DEFAULT 0,
                        unit1               TEXT DEFAULT '',
                        unit2               TEXT DEFAULT '',
                        net_weight          REAL DEFAULT 0,
                        gross_weight        REAL DEFAULT 0,
                        cbm                 REAL DEFAULT 0,
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1,
                        PRIMARY KEY (product_code, company_id)
                    );
                    CREATE INDEX IF NOT EXISTS idx_sc_code    ON StockCards (product_code);
                    CREATE INDEX IF NOT EXISTS idx_sc_company ON StockCards (company_id, is_deleted);

                    -- ─── APP SETTINGS ─────────────────────────────────────────────────
                    CREATE TABLE IF NOT EXISTS AppSettings (
                        company_id          TEXT NOT NULL PRIMARY KEY,
                        default_dim_unit    TEXT NOT NULL DEFAULT 'cm',
                        lock_dim_unit       INTEGER NOT NULL DEFAULT 0,
                        default_currency    TEXT NOT NULL DEFAULT 'USD',
                        lock_currency       INTEGER NOT NULL DEFAULT 0,
                        default_vat_rate            REAL NOT NULL DEFAULT 20,
                        default_price_includes_vat  INTEGER NOT NULL DEFAULT 0,
                        -- Şirket logosu REFERANSI (obj:{id}). MySQL şemasıyla parite için burada da
                        -- durur: bulut→yerel aktarımda satır bu kolonla kopyalanır (yoksa COPY_FAILED).
                        company_logo_ref            TEXT NOT NULL DEFAULT ''
                    );

                    -- ─── LABEL SETTINGS ───────────────────────────────────────────────
                    CREATE TABLE IF NOT EXISTS LabelSettings (
                        company_id          TEXT NOT NULL PRIMARY KEY,
                        show_branch         INTEGER NOT NULL DEFAULT 1,
                        show_company_logo   INTEGER NOT NULL DEFAULT 1,
                        show_product_photo  INTEGER NOT NULL DEFAULT 1,
                        show_product_guide  INTEGER NOT NULL DEFAULT 1,
                        show_barcode_qr     INTEGER NOT NULL DEFAULT 0,
                        row1                TEXT NOT NULL DEFAULT 'Model',
                        row2                TEXT NOT NULL DEFAULT 'ProductName',
                        row3                TEXT NOT NULL DEFAULT 'CustomerName',
                        row4                TEXT NOT NULL DEFAULT 'SecondTitle',
                        row5                TEXT NOT NULL DEFAULT 'City',
                        row6                TEXT NOT NULL DEFAULT 'District'
                    );

                    -- ─── GEÇİCİ (TASLAK) OKUTMA OTURUMU ───────────────────────────────
                    -- Okutma ekranındaki yarım kalmış yükleme. İki tablo:
                    --   tmp_loading  = oturum başlığı (hangi sevk emirleri, notlar)
                    --   tmp_barcodes = o oturumda okutulmuş barkodlar
                    --
                    -- Şema yerel SQLite'ta ve merkezî MySQL'de AYNI (tenant_id hariç): taslak
                    -- sisteme ulaşılamadığında cihazın yerel SQLite'ına düşüyor, sonra
                    -- sisteme aktar dendiğinde satırlar birebir kopyalanıyor. Alan adları
                    -- ayrışsaydı aktarım kodu iki şemayı çevirmek zorunda kalırdı.
                    -- tmp_loading: yükleme SATIRI başına bir kayıt — mevcut yüklemenin birebir
                    -- fotoğrafı. Sevk emri satırları çağırınca DB'den taze okunmuyor, çünkü
                    -- çevrimdışıyken tam da o veritabanına erişilemiyor; taslak kendi kendine
                    -- yeter olmak zorunda.
                    -- Başlık alanları (tmp_code, notlar, tarihler, kullanıcılar) her satırda
                    -- tekrarlanır: kaydetme deseni aynı tmp_no'yu sil + yeniden yaz olduğu için
                    -- ayrı bir başlık tablosu tutmanın getirisi yok, iki tablo yeterli.
                    CREATE TABLE IF NOT EXISTS tmp_loading (
                        tmp_no              TEXT NOT NULL,
                        line_no             INTEGER NOT NULL,
                        -- Kullanıcıya gösterilen kod (GK-20260726-1043). Merkezî sequence'ten
                        -- ALINAMAZ: çevrimdışıyken o veritabanına erişemiyoruz.
                        tmp_code            TEXT NOT NULL DEFAULT '',
                        company_id          TEXT NOT NULL DEFAULT '',
                        notes               TEXT NOT NULL DEFAULT '',
                        shipment_no         TEXT NOT NULL DEFAULT '',
                        shipment_line       INTEGER NOT NULL DEFAULT 0,
                        order_no            TEXT NOT NULL DEFAULT '',
                        order_line          INTEGER NOT NULL DEFAULT 0,
                        customer_name       TEXT NOT NULL DEFAULT '',
                        product_code        TEXT NOT NULL DEFAULT '',
                        product_name        TEXT NOT NULL DEFAULT '',
                        shipment_qty        REAL NOT NULL DEFAULT 0,
                        shipment_pkg_qty    INTEGER NOT NULL DEFAULT 0,
                        pkg_per_unit        INTEGER NOT NULL DEFAULT 0,
                        total_pkg_qty       INTEGER NOT NULL DEFAULT 0,
                        scanned_qty         INTEGER NOT NULL DEFAULT 0,
                        created_by_user_id  TEXT NOT NULL DEFAULT '',
                        created_at          TEXT NOT NULL DEFAULT '',
                        updated_by_user_id  TEXT NOT NULL DEFAULT '',
                        updated_at          TEXT NOT NULL DEFAULT '',
                        PRIMARY KEY (tmp_no, line_no)
                    );

                    -- tmp_barcodes: PAKET başına bir kayıt, okutuldu/okutulmadı bayrağıyla.
                    -- Yalnız okutulanlar değil TÜM paket listesi saklanır; taslak çağrılınca
                    -- ekran hangi paketin eksik olduğunu da gösterebilsin.
                    CREATE TABLE IF NOT EXISTS tmp_barcodes (
                        tmp_no              TEXT NOT NULL,
                        order_no            TEXT NOT NULL DEFAULT '',
                        order_line          INTEGER NOT NULL DEFAULT 0,
                        unit_qty_seq        INTEGER NOT NULL DEFAULT 0,
                        pkg_seq             INTEGER NOT NULL DEFAULT 0,
                        barcode_number      TEXT NOT NULL DEFAULT '',
                        is_scanned          INTEGER NOT NULL DEFAULT 0,
                        PRIMARY KEY (tmp_no, order_no, order_line, unit_qty_seq, pkg_seq)
                    );

                    -- ─── CUSTOMERS ────────────────────────────────────────────────────
                    CREATE TABLE IF NOT EXISTS Customers (
                        customer_code           TEXT NOT NULL,
                        customer_name           TEXT NOT NULL DEFAULT '',
                        customer_name_norm      TEXT NOT NULL DEFAULT '',
                        city                    TEXT DEFAULT '',
                        district                TEXT DEFAULT '',
                        phone                   TEXT DEFAULT '',
                        email                   TEXT DEFAULT '',
                        address                 TEXT DEFAULT '',
                        address2                TEXT DEFAULT '',
                        country                 TEXT DEFAULT '',
                        trade_licence_no        TEXT DEFAULT '',
                        is_einvoice_registered  INTEGER NOT NULL DEFAULT 0,
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1,
                        PRIMARY KEY (customer_code, company_id)
                    );
                    CREATE INDEX IF NOT EXISTS idx_cust_code    ON Customers (customer_code);
                    CREATE INDEX IF NOT EXISTS idx_cust_company ON Customers (company_id, is_deleted);
                    CREATE INDEX IF NOT EXISTS idx_cust_name    ON Customers (customer_name_norm);

                  
                    -- ─── COMPANY BRANCHES ────────────────────────────────────────────
                    CREATE TABLE IF NOT EXISTS CompanyBranches (
                        branch_code         TEXT NOT NULL,
                        branch_name         TEXT NOT NULL DEFAULT '',
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1,
                        PRIMARY KEY (branch_code, company_id)
                    );
                    CREATE INDEX IF NOT EXISTS idx_cb_code    ON CompanyBranches (branch_code);
                    CREATE INDEX IF NOT EXISTS idx_cb_company ON CompanyBranches (company_id, is_deleted);

                    -- ─── INVOICES ─────────────────────────────────────────────────────
                    CREATE TABLE IF NOT EXISTS Invoices (
                        id                  INTEGER PRIMARY KEY AUTOINCREMENT,
                        invoice_no          TEXT NOT NULL UNIQUE,
                        invoice_date        TEXT,
                        invoice_type        TEXT NOT NULL DEFAULT 'efatura',
                        customer_code       TEXT DEFAULT '',
                        customer_name       TEXT DEFAULT '',
                        branch_code         TEXT DEFAULT '',
                        branch_name         TEXT DEFAULT '',
                        shipment_no         TEXT DEFAULT '',
                        currency            TEXT NOT NULL DEFAULT 'TRY',
                        exchange_rate       REAL NOT NULL DEFAULT 1,
                        subtotal            REAL DEFAULT 0,
                        vat_total           REAL DEFAULT 0,
                        discount_total      REAL DEFAULT 0,
                        grand_total         REAL DEFAULT 0,
                        notes               TEXT DEFAULT '',
                        status              TEXT NOT NULL DEFAULT 'draft',
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1
                    );
                    CREATE INDEX IF NOT EXISTS idx_inv_invoice_no ON Invoices (invoice_no);
                    CREATE INDEX IF NOT EXISTS idx_inv_customer   ON Invoices (customer_code);
                    CREATE INDEX IF NOT EXISTS idx_inv_shipment   ON Invoices (shipment_no);
                    CREATE INDEX IF NOT EXISTS idx_inv_company    ON Invoices (company_id, is_deleted);
                    CREATE INDEX IF NOT EXISTS idx_inv_status     ON Invoices (status);

                    -- ─── INVOICE LINES ────────────────────────────────────────────────
                    CREATE TABLE IF NOT EXISTS InvoiceLines (
                        invoice_no          TEXT NOT NULL,
                        line_no             INTEGER NOT NULL,
                        order_no            TEXT DEFAULT '',
                        order_line          INTEGER DEFAULT 0,
                        shipment_no         TEXT DEFAULT '',
                        shipment_line       INTEGER DEFAULT 0,
                        product_code        TEXT DEFAULT '',
                        product_name        TEXT DEFAULT '',
                        quantity            REAL DEFAULT 0,
                        unit                TEXT DEFAULT '',
                        unit_price          REAL DEFAULT 0,
                        vat_rate            REAL DEFAULT 20,
                        line_subtotal       REAL DEFAULT 0,
                        line_vat            REAL DEFAULT 0,
                        line_discount       REAL DEFAULT 0,
                        line_total          REAL DEFAULT 0,
                        description         TEXT DEFAULT '',
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1,
                        PRIMARY KEY (invoice_no, line_no)
                    );
                    CREATE INDEX IF NOT EXISTS idx_invl_invoice ON InvoiceLines (invoice_no);
                    CREATE INDEX IF NOT EXISTS idx_invl_order   ON InvoiceLines (order_no, order_line);
                    CREATE INDEX IF NOT EXISTS idx_invl_company ON InvoiceLines (company_id, is_deleted);

                    -- ─── E-INVOICING SETTINGS (per-company taxpayer info + prefixes) ──
                    CREATE TABLE IF NOT EXISTS EInvoicingSettings (
                        company_id                    TEXT NOT NULL PRIMARY KEY,
                        company_title                 TEXT NOT NULL DEFAULT '',
                        taxpayer_number               TEXT NOT NULL DEFAULT '',
                        tax_office                    TEXT NOT NULL DEFAULT '',
                        mersis_no                     TEXT DEFAULT '',
                        registration_no               TEXT DEFAULT '',
                        address                       TEXT DEFAULT '',
                        city                          TEXT DEFAULT '',
                        district                      TEXT DEFAULT '',
                        postal_code                   TEXT DEFAULT '',
                        country_code                  TEXT NOT NULL DEFAULT 'TR',
                        despatch_prefix               TEXT NOT NULL DEFAULT 'SEV',
                        invoice_prefix                TEXT NOT NULL DEFAULT 'FAT',
                        archived_invoice_prefix       TEXT NOT NULL DEFAULT 'ARS',
                        despatch_taxpayer_start_date  TEXT,
                        invoice_taxpayer_start_date   TEXT
                    );

                    -- ─── DOCUMENT NUMBER SEQUENCE (per company × type × year) ─────────
                    CREATE TABLE IF NOT EXISTS DocumentNumberSequence (
                        company_id          TEXT NOT NULL,
                        document_type       TEXT NOT NULL,
                        year                INTEGER NOT NULL,
                        last_sequence       INTEGER NOT NULL DEFAULT 0,
                        PRIMARY KEY (company_id, document_type, year)
                    );

                    -- ─── CARRIERS (taşıyıcı / araç / şoför) ───────────────────────────
                    CREATE TABLE IF NOT EXISTS Carriers (
                        carrier_code        TEXT NOT NULL,
                        carrier_name        TEXT NOT NULL DEFAULT '',
                        carrier_name_norm   TEXT NOT NULL DEFAULT '',
                        tax_number          TEXT DEFAULT '',
                        vehicle_plate       TEXT DEFAULT '',
                        vehicle_plate_norm  TEXT NOT NULL DEFAULT '',
                        driver_name         TEXT DEFAULT '',
                        driver_name_norm    TEXT NOT NULL DEFAULT '',
                        driver_national_id  TEXT DEFAULT '',
                        phone               TEXT DEFAULT '',
                        notes               TEXT DEFAULT '',
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1,
                        PRIMARY KEY (carrier_code, company_id)
                    );
                    CREATE INDEX IF NOT EXISTS idx_carr_code    ON Carriers (carrier_code);
                    CREATE INDEX IF NOT EXISTS idx_carr_company ON Carriers (company_id, is_deleted);
                    CREATE INDEX IF NOT EXISTS idx_carr_name    ON Carriers (carrier_name_norm);
                    CREATE INDEX IF NOT EXISTS idx_carr_plate   ON Carriers (vehicle_plate_norm);
                    CREATE INDEX IF NOT EXISTS idx_carr_driver  ON Carriers (driver_name_norm);

                    -- ─── DESPATCH NOTES (İrsaliye başlığı) ────────────────────────────
                    CREATE TABLE IF NOT EXISTS DespatchNotes (
                        id                    INTEGER PRIMARY KEY AUTOINCREMENT,
                        despatch_no           TEXT NOT NULL UNIQUE,
                        despatch_date         TEXT,
                        actual_despatch_date  TEXT,
                        actual_despatch_time  TEXT DEFAULT '',
                        customer_code         TEXT DEFAULT '',
                        customer_name         TEXT DEFAULT '',
                        customer_name_norm    TEXT NOT NULL DEFAULT '',
                        branch_code           TEXT DEFAULT '',
                        branch_name           TEXT DEFAULT '',
                        delivery_address      TEXT DEFAULT '',
                        carrier_code          TEXT DEFAULT '',
                        total_net_weight      REAL DEFAULT 0,
                        total_gross_weight    REAL DEFAULT 0,
                        total_cbm             REAL DEFAULT 0,
                        total_pkg_qty         INTEGER DEFAULT 0,
                        currency              TEXT NOT NULL DEFAULT 'TRY',
                        exchange_rate         REAL NOT NULL DEFAULT 1,
                        price_includes_vat    INTEGER NOT NULL DEFAULT 0,
                        discount_rate         REAL NOT NULL DEFAULT 0,
                        subtotal              REAL DEFAULT 0,
                        discount_total        REAL DEFAULT 0,
                        vat_total             REAL DEFAULT 0,
                        grand_total           REAL DEFAULT 0,
                        notes                 TEXT DEFAULT '',
                        status                TEXT NOT NULL DEFAULT 'draft',
                        ettn                  TEXT DEFAULT '',
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1
                    );
                    CREATE INDEX IF NOT EXISTS idx_dn_despatch_no ON DespatchNotes (despatch_no);
                    CREATE INDEX IF NOT EXISTS idx_dn_customer    ON DespatchNotes (customer_code);
                    CREATE INDEX IF NOT EXISTS idx_dn_customer_nm ON DespatchNotes (customer_name_norm);
                    CREATE INDEX IF NOT EXISTS idx_dn_carrier     ON DespatchNotes (carrier_code);
                    CREATE INDEX IF NOT EXISTS idx_dn_company     ON DespatchNotes (company_id, is_deleted);
                    CREATE INDEX IF NOT EXISTS idx_dn_status      ON DespatchNotes (status);

                    -- ─── DESPATCH NOTE LINES (İrsaliye satırı) ────────────────────────
                    CREATE TABLE IF NOT EXISTS DespatchNoteLines (
                        despatch_no         TEXT NOT NULL,
                        line_no             INTEGER NOT NULL,
                        loading_no          TEXT DEFAULT '',
                        loading_line        INTEGER DEFAULT 0,
                        shipment_no         TEXT DEFAULT '',
                        shipment_line       INTEGER DEFAULT 0,
                        order_no            TEXT DEFAULT '',
                        order_line          INTEGER DEFAULT 0,
                        customer_code       TEXT DEFAULT '',
                        customer_name       TEXT DEFAULT '',
                        product_code        TEXT DEFAULT '',
                        product_name        TEXT DEFAULT '',
                        product_name_norm   TEXT NOT NULL DEFAULT '',
                        quantity            REAL DEFAULT 0,
                        invoiced_qty        REAL DEFAULT 0,
                        unit                TEXT DEFAULT '',
                        unit_price          REAL DEFAULT 0,
                        discount_rate       REAL DEFAULT 0,
                        line_discount       REAL DEFAULT 0,
                        vat_rate            REAL DEFAULT 0,
                        line_vat            REAL DEFAULT 0,
                        line_subtotal       REAL DEFAULT 0,
                        line_total          REAL DEFAULT 0,
                        pkg_qty             INTEGER DEFAULT 0,
                        net_weight          REAL DEFAULT 0,
                        gross_weight        REAL DEFAULT 0,
                        cbm                 REAL DEFAULT 0,
                        description         TEXT DEFAULT '',
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1,
                        PRIMARY KEY (despatch_no, line_no)
                    );
                    CREATE INDEX IF NOT EXISTS idx_dnl_despatch ON DespatchNoteLines (despatch_no);
                    CREATE INDEX IF NOT EXISTS idx_dnl_loading  ON DespatchNoteLines (loading_no, loading_line);
                    CREATE INDEX IF NOT EXISTS idx_dnl_company  ON DespatchNoteLines (company_id, is_deleted);

                    -- ─── IDENTITY TABLES ──────────────────────────────────────────────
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

                    -- Abonelik/plan/ödeme tabloları kaldırıldı: entitlement merkezi lisans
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
                        -- D18: yönetici sıfırlaması TEK KULLANIMLIKTIR (bkz. AuthSqliteSchema).
                        MustChangePassword  INTEGER NOT NULL DEFAULT 0,
                        FOREIGN KEY (CompanyId) REFERENCES Companies(CompanyId)
                    );
                    CREATE INDEX IF NOT EXISTS idx_AppUsers_NormalizedEmail    ON AppUsers (NormalizedEmail);
                    CREATE INDEX IF NOT EXISTS idx_AppUsers_NormalizedUserName ON AppUsers (NormalizedUserName);
                    CREATE INDEX IF NOT EXISTS idx_AppUsers_CompanyId          ON AppUsers (CompanyId);

                    -- D18: kimlik olaylarının yerel izi. Bugün tek olay 'admin-password-reset';
                    -- sıfırlama sessizce kimliğe bürünmeye dönüşmesin diye kayıt şart.
                    -- Yalnız EKLENİR (uygulamada silme/güncelleme yolu yoktur).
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

                    -- ─── SAYFA YETKİLENDİRMESİ (red listesi) ──────────────────────────
                    -- Kullanıcıya KAPALI sayfalar. Satır YOKSA tüm sayfalar açıktır — varsayılan bu.
                    -- İzin listesi olsaydı ürüne eklenen her yeni sayfa herkese KAPALI doğardı.
                    -- PageKey = rota href'i (NavRoutes.All); gösterge paneli için BOŞ STRING —
                    -- meşru bir anahtardır, ""kısıt yok"" demek değildir.
                    --
                    -- KAYNAK license-portal.example'dır (license_page_denials): yetkiler orada, Hesabım → Ekip
                    -- sayfasından verilir. Bu tablo YEREL AYNADIR ve merkezî DB'deki karşılığıyla
                    -- şema paritesi için burada durur. Bugün cihaz-yerel kurulumda koltuk modeli
                    -- olmadığı için satır oluşmaz; uygulama boş tabloyu ""kısıt yok"" olarak okur.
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

                    -- ─── DIŞA AKTARMA DENETİM KAYDI ───────────────────────────────────
                    -- ""Kim, ne zaman, hangi veriyi dışarı çıkardı."" Reddedilen denemeler de yazılır.
                    -- İŞ tablosu DEĞİLDİR: LocalDataWipe.KeepTables içindedir, yoksa dışa aktarmayı
                    -- yapan kişi ""Verileri Sil"" ile kendi izini temizleyebilirdi.
                    -- Merkezî modda dosya tüm tenant'lar için ortaktır → okuma DAİMA TenantId/CompanyId
                    -- yüklemiyle yapılır (ExportAuditStore). Saklama 90 gün (gizlilik politikası §9).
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

                    -- ─── USER COLUMN PREFERENCES ──────────────────────────────────────
                    CREATE TABLE IF NOT EXISTS UserColumnPreferences (
                        company_id  TEXT NOT NULL,
                        user_id     TEXT NOT NULL,
                        page_name   TEXT NOT NULL,
                        preferences TEXT NOT NULL DEFAULT '{}',
                        PRIMARY KEY (company_id, user_id, page_name)
                    );

                    -- ─── FILE OBJECTS (fotoğraf / kılavuz / ek dosya) ─────────────────
                    -- Binary'nin KENDİSİ burada DEĞİL: nesne deposunda (Alsanex.Storage). Burada
                    -- yalnız referans + metadata durur. StockCards.image_path / guide_path artık
                    -- 'obj:{id}' tutar (URL değil — sağlayıcı/bölge değişince kırılmasın).
                    -- sha256 UNIQUE → aynı görsel iki kez yer kaplamaz (dedupe) ve yükleme idempotent
                    -- olur (çevrimdışı kuyruk retry'ı güvenli).
                    CREATE TABLE IF NOT EXISTS FileObjects (
                        id                  TEXT PRIMARY KEY,
                        sha256              TEXT NOT NULL,
                        storage_key         TEXT NOT NULL,
                        kind                TEXT NOT NULL DEFAULT '',
                        mime                TEXT NOT NULL DEFAULT '',
                        size_bytes          INTEGER NOT NULL DEFAULT 0,
                        width               INTEGER NOT NULL DEFAULT 0,
                        height              INTEGER NOT NULL DEFAULT 0,
                        provider            TEXT NOT NULL DEFAULT '',
                        bucket              TEXT NOT NULL DEFAULT '',
                        
                        company_id              TEXT NOT NULL DEFAULT '',
                        created_by_user_id      TEXT NOT NULL DEFAULT '',
                        created_at              TEXT NOT NULL DEFAULT (datetime('now')),
                        updated_by_user_id      TEXT,
                        updated_at              TEXT,
                        deleted_by_user_id      TEXT,
                        deleted_at              TEXT,
                        is_deleted              INTEGER NOT NULL DEFAULT 0,
                        source_module           TEXT NOT NULL DEFAULT 'Logistics',
                        row_version             INTEGER NOT NULL DEFAULT 1,
                        UNIQUE (sha256)
                    );
                    CREATE INDEX IF NOT EXISTS idx_fo_company ON FileObjects (company_id, is_deleted);

                    -- ─── AI ASSISTANT: kullanıcı token cüzdanı ────────────────────────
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

                    -- ─── AI ASSISTANT: kullanım/satın alma hareketleri ────────────────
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

                    -- ─── AI ASSISTANT: satışta sunulan token paketleri ────────────────
                    CREATE TABLE IF NOT EXISTS AiTokenPackages (
                        PackageCode    TEXT PRIMARY KEY,
                        PackageName    TEXT NOT NULL,
                        InputTokens    INTEGER NOT NULL,
                        OutputTokens   INTEGER NOT NULL,
                        PriceUsd       REAL NOT NULL,
                        IsActive       INTEGER NOT NULL DEFAULT 1
                    );", conn, null))
                {
                    // Keys follow two patterns. Master data uses composite keys with company_id:
                    // StockCards, Customers, CompanyBranches and Carriers use (code, company_id),
                    // so the same product code can exist once per company. Documents instead use
                    // UNIQUE numbers such as shipment_no, loading_no, invoice_no and despatch_no,
                    // plus line tables keyed by (number, line), and these keys do not include
                    // company_id. tmp_barcodes keys each package by (tmp_no, order_no, order_line,
                    // unit_qty_seq, pkg_seq), and tmp_loading by (tmp_no, line_no). A single
                    // ExecuteNonQuery runs the entire batch, and a failing statement sends the
                    // method to the outer catch.
                    cmd.ExecuteNonQuery();
                }

                // Seeding runs after table creation because it inserts into Roles and
                // AiTokenPackages. INSERT OR IGNORE skips rows that collide with a uniqueness
                // rule, namely Roles.RoleName UNIQUE and AiTokenPackages.PackageCode PRIMARY KEY.
                // Repeated calls therefore add no duplicates, but they also never update existing
                // rows: a changed description, price or token count here does not reach a database
                // that already holds that code. Every pack keeps a 10:3 input-to-output token
                // ratio, for example 200000 to 60000 for MSG100 and 10000000 to 3000000 for LARGE.
                using (DbCommand seed = NewCmd(@"
                    INSERT OR IGNORE INTO Roles (RoleName,RoleDescription,IsSystem) VALUES
                        ('SystemAdmin','Platform administrator',1),
                        ('CompanyAdmin','Company owner / manager',1),
                        ('CompanyUser','Standard employee',1),
                        ('Viewer','Read-only access',1);

                    INSERT OR IGNORE INTO AiTokenPackages (PackageCode,PackageName,InputTokens,OutputTokens,PriceUsd,IsActive) VALUES
                        ('MSG100', '100 Message Pack', 200000,    60000,  1.00, 1),
                        ('SMALL',  'Small Pack',   500000,   150000, 4.99, 1),
                        ('MEDIUM', 'Medium Pack', 2000000,   600000, 14.99, 1),
                        ('LARGE',  'Large Pack', 10000000,  3000000, 59.99, 1);", conn, null))
                {
                    // The four roles go in with IsSystem = 1, and their RoleId values come from
                    // AUTOINCREMENT, so ids depend on insertion order and on earlier rows. The
                    // AppUsers table refers to a role by RoleName text, defaulting to
                    // 'CompanyUser', and not by RoleId, so the name spellings here matter. Unlike
                    // the migrations, a failure in this seed batch is not swallowed: it goes to
                    // the outer catch, and the method returns the message without running any
                    // migration.
                    seed.ExecuteNonQuery();
                }

                // This list is the only way existing databases gain or lose columns, and it also
                // shapes fresh databases. Some columns are created nowhere else:
                // StockCards.conversion_rate, weight_unit and unit_weight;
                // AppSettings.default_weight_unit, lock_weight_unit and language;
                // OrderLines.pkg_qty; and LoadingOrders.notes. On a new database these come only
                // from the ALTERs. Entries whose column is already in the CREATE above, such as
                // StockCards.price_currency, fail as duplicates and are ignored. An ADD COLUMN
                // with NOT NULL carries a non-null DEFAULT, as SQLite requires when adding such a
                // column to a table that has rows.
                string[] migrations = new string[]
                {
                    "ALTER TABLE StockCards ADD COLUMN price_currency TEXT DEFAULT 'USD'",
                    "ALTER TABLE StockCards ADD COLUMN dim_width REAL DEFAULT 0",
                    "ALTER TABLE StockCards ADD COLUMN dim_length REAL DEFAULT 0",
                    "ALTER TABLE StockCards ADD COLUMN dim_height REAL DEFAULT 0",
                    "ALTER TABLE StockCards ADD COLUMN dim_unit TEXT DEFAULT 'cm'",
                    "ALTER TABLE StockCards ADD COLUMN conversion_rate REAL DEFAULT 0",
                    "ALTER TABLE StockCards ADD COLUMN weight_unit TEXT DEFAULT 'kg'",
                    "ALTER TABLE StockCards ADD COLUMN unit_weight REAL DEFAULT 0",
                    "ALTER TABLE OrderLines ADD COLUMN price_currency TEXT DEFAULT 'USD'",
                    "ALTER TABLE AppSettings ADD COLUMN default_weight_unit TEXT DEFAULT 'kg'",
                    "ALTER TABLE AppSettings ADD COLUMN lock_weight_unit INTEGER DEFAULT 0",
                    "ALTER TABLE AppSettings ADD COLUMN language TEXT DEFAULT ''",
                    "ALTER TABLE StockCards DROP COLUMN dimensions",
                    "ALTER TABLE AppUsers ADD COLUMN PhotoUrl TEXT",
                    "ALTER TABLE Companies ADD COLUMN LogoUrl TEXT",
                    "ALTER TABLE StockCards ADD COLUMN guide_path TEXT DEFAULT ''",
                    "ALTER TABLE OrderLines ADD COLUMN pkg_qty INTEGER DEFAULT 0",
                    "ALTER TABLE LoadingOrders DROP COLUMN customer_name",
                    "ALTER TABLE LoadingOrders DROP COLUMN customer_name_norm",
                    "ALTER TABLE LoadingOrders DROP COLUMN branch",
                    "ALTER TABLE LoadingOrders DROP COLUMN branch_norm",
                    "ALTER TABLE ShipmentOrders ADD COLUMN total_net_weight REAL DEFAULT 0",
                    "ALTER TABLE ShipmentOrders ADD COLUMN total_gross_weight REAL DEFAULT 0",
                    "ALTER TABLE ShipmentOrders ADD COLUMN total_cbm REAL DEFAULT 0",
                    "ALTER TABLE ShipmentOrderLines ADD COLUMN net_weight REAL DEFAULT 0",
                    "ALTER TABLE ShipmentOrderLines ADD COLUMN gross_weight REAL DEFAULT 0",
                    "ALTER TABLE ShipmentOrderLines ADD COLUMN cbm REAL DEFAULT 0",
                    "ALTER TABLE LoadingOrders ADD COLUMN total_net_weight REAL DEFAULT 0",
                    "ALTER TABLE LoadingOrders ADD COLUMN total_gross_weight REAL DEFAULT 0",
                    "ALTER TABLE LoadingOrders ADD COLUMN total_cbm REAL DEFAULT 0",
                    "ALTER TABLE LoadingOrderLines ADD COLUMN net_weight REAL DEFAULT 0",
                    "ALTER TABLE LoadingOrderLines ADD COLUMN gross_weight REAL DEFAULT 0",
                    "ALTER TABLE LoadingOrderLines ADD COLUMN cbm REAL DEFAULT 0",
                    "ALTER TABLE LoadingOrders ADD COLUMN notes TEXT DEFAULT ''",
                    "ALTER TABLE OrderLines DROP COLUMN user_code",
                    "ALTER TABLE Barcodes ADD COLUMN is_scanned INTEGER DEFAULT 0",
                    "ALTER TABLE Customers ADD COLUMN trade_licence_no TEXT DEFAULT ''",
                    "ALTER TABLE Customers ADD COLUMN is_einvoice_registered INTEGER NOT NULL DEFAULT 0",
                    "ALTER TABLE LoadingOrderLines ADD COLUMN despatched_qty REAL DEFAULT 0",
                    "ALTER TABLE DespatchNotes ADD COLUMN discount_rate REAL NOT NULL DEFAULT 0",
                    "ALTER TABLE DespatchNoteLines ADD COLUMN customer_code TEXT DEFAULT ''",
                    "ALTER TABLE DespatchNoteLines ADD COLUMN customer_name TEXT DEFAULT ''",
                    "ALTER TABLE AppSettings ADD COLUMN default_vat_rate REAL NOT NULL DEFAULT 20",
                    "ALTER TABLE AppSettings ADD COLUMN default_price_includes_vat INTEGER NOT NULL DEFAULT 0",
                    "ALTER TABLE AppSettings ADD COLUMN company_logo_ref TEXT NOT NULL DEFAULT ''",
                    "ALTER TABLE EInvoicingSettings ADD COLUMN company_title TEXT NOT NULL DEFAULT ''",
                    "ALTER TABLE EInvoicingSettings ADD COLUMN address TEXT DEFAULT ''",
                    "ALTER TABLE EInvoicingSettings ADD COLUMN city TEXT DEFAULT ''",
                    "ALTER TABLE EInvoicingSettings ADD COLUMN district TEXT DEFAULT ''",
                    "ALTER TABLE LabelSettings ADD COLUMN show_barcode_qr INTEGER NOT NULL DEFAULT 0",
                    "ALTER TABLE AppUsers ADD COLUMN MustChangePassword INTEGER NOT NULL DEFAULT 0"
                };
                // Each statement runs separately and in list order, so one failure does not stop
                // the later ones. Worked case: on a new database, "ADD COLUMN price_currency" on
                // StockCards fails because the CREATE already has it, while "ADD COLUMN
                // unit_weight" succeeds. "DROP COLUMN dimensions" fails because that column was
                // never created. All three outcomes are accepted, and the loop moves on to the
                // next entry.
                foreach (string sql in migrations)
                {
                    // The per-statement try makes failure the normal outcome for statements whose
                    // change is already in place. It is also why appending an entry is enough for
                    // a new column: databases that lack the column get it, and databases that have
                    // it throw and carry on.
                    try
                    {
                        using DbCommand mig = NewCmd(sql, conn, null);
                        // The empty catch swallows every exception, not only duplicate-column or
                        // missing-column errors. Any other cause of failure is just as silent: the
                        // column is not added or not dropped, and the method still returns
                        // SUCCESS. Code that reads a migrated column cannot rely on this method's
                        // result to know the column exists.
                        mig.ExecuteNonQuery();
                    }
                    catch
                    {
                    }
                }

                // SUCCESS means that the connection opened, the table batch ran and the seed batch
                // ran. It says nothing about individual migrations, which can all have failed
                // without changing this result.
                return "SUCCESS";
            }
            catch (Exception ex)
            {
                // Only the exception message is returned; the exception type and stack trace are
                // dropped. Callers tell success from failure by comparing the text with "SUCCESS",
                // so changing that literal affects every caller that checks it. Connection,
                // table-batch and seed errors all arrive here as plain text.
                return ex.Message;
            }
        }
    }
}
