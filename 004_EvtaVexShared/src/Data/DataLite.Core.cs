using System;
using System.Threading;

namespace EvtaVex.Shared.Data
{
    public partial class DataLite
    {
        /// <summary>
        /// Provider switch set by DatabaseConfig: true for MySQL/MariaDB, false for SQLite.
        /// </summary>
        public static bool IsMySQL { get; set; }

        /// <summary>Default business connection string.</summary>
        public static string ConnectionString { get; set; } = string.Empty;

        /// <summary>
        /// Auth SQLite connection string; empty means the auth tables live in the business
        /// SQLite file.
        /// </summary>
        public static string AuthConnectionString { get; set; } = string.Empty;

        /// <summary>Licence read-only flag, set by the entitlement gate.</summary>
        public static bool ReadOnly { get; set; }

        /// <summary>
        /// When true a write without a tenant throws, and unexpected write errors are raised as
        /// DataOperationException instead of returning false.
        /// </summary>
        public static bool TenantRequired { get; set; }

        /// <summary>
        /// The licence's tenant id (Entitlement.TenantId), set by the start. Only the MySQL tables
        /// carry tenant_id, so the default TenantResolver asks it in MySQL mode only and gives no
        /// tenant in SQLite mode.
        /// </summary>
        public static Func<string?> LicenceTenantResolver { get; set; }

        static DataLite()
        {
            TenantResolver = () => IsMySQL ? LicenceTenantResolver?.Invoke() : null;
        }

        private static readonly AsyncLocal<string?> _tenant = new();
        private static readonly AsyncLocal<string?> _connOverride = new();
        private static readonly AsyncLocal<bool> _writeScope = new();

        /// <summary>First words of the statements that IsWriteSql counts as writes.</summary>
        private static readonly string[] WriteKeywords =
        {
            "INSERT", "UPDATE", "DELETE", "REPLACE", "MERGE",
            "CREATE", "ALTER", "DROP", "TRUNCATE", "RENAME"
        };

        /// <summary>
        /// Columns added to the auth tables after their first release; each runs alone and an
        /// already applied one fails harmlessly.
        /// </summary>
        private static readonly string[] AuthMigrations =
        {
            "ALTER TABLE AppUsers ADD COLUMN PhotoUrl TEXT",
            "ALTER TABLE Companies ADD COLUMN LogoUrl TEXT",
            "ALTER TABLE AppUsers ADD COLUMN MustChangePassword INTEGER NOT NULL DEFAULT 0"
        };

        /// <summary>
        /// Internal writes (schema creation, upgrades) run inside this scope, which lifts the
        /// read-only and tenant checks of NewCmd for the current async flow.
        /// </summary>
        private sealed class WriteScope : IDisposable
        {
            private readonly bool _previous;

            public WriteScope()
            {
                _previous = _writeScope.Value;
                _writeScope.Value = true;
            }

            public void Dispose() => _writeScope.Value = _previous;
        }

        /// <summary>
        /// Sets the tenant for the current async flow, and its connection when
        /// TenantConnectionResolver gives one; Dispose restores the previous values.
        /// </summary>
        private sealed class TenantScope : IDisposable
        {
            private readonly string? _previousTenant;
            private readonly string? _previousConn;

            public TenantScope(string tenantId)
            {
                _previousTenant = _tenant.Value;
                _previousConn = _connOverride.Value;
                _tenant.Value = tenantId;
                _connOverride.Value = TenantConnectionResolver?.Invoke(tenantId) ?? _previousConn;
            }

            public void Dispose()
            {
                _tenant.Value = _previousTenant;
                _connOverride.Value = _previousConn;
            }
        }

        /// <summary>A write refused because the licence is read-only (LICENSE_READONLY).</summary>
        public class ReadOnlyLicenseException : Exception
        {
            public ReadOnlyLicenseException()
                : base("Lisans salt-okunur: veri değiştirilemez.") { }
        }
    }

    /// <summary>A write attempted without a tenant while tenants are required.</summary>
    public class TenantContextMissingException : Exception
    {
        public TenantContextMissingException()
            : base("Tenant bağlamı yok: işlem yapılmadı.") { }
    }

    /// <summary>An unexpected write failure while tenants are required.</summary>
    public class DataOperationException : Exception
    {
        public DataOperationException(string operation, Exception inner)
            : base($"{operation}: {inner.Message}", inner) { }
    }

    /// <summary>
    /// A write refused by a quantity rule; Code (OVER_SHIPMENT, OVER_LOADING) reaches
    /// SaveResult.Code.
    /// </summary>
    public class IntegrityViolationException : Exception
    {
        public string Code { get; }

        public IntegrityViolationException(string code, string message)
            : base(message)
        {
            Code = code;
        }
    }
}
