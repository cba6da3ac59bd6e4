/*
 * Adds provider-neutral parameter binding for SQLite and MySQL commands: AddWithValue dispatches
 * on the concrete parameter collection type, and Apply sends each ParamList pair through it.
 */
using Microsoft.Data.Sqlite;
using MySqlConnector;
using System;
using System.Data.Common;
using System.Resources;

namespace EvtaVex.Shared.Data
{
    internal static class DbExtensions
    {
        // SQLite & MySQL için ortak AddWithValue uzantısı
        public static DbParameter AddWithValue(this DbParameterCollection coll, string name, object value)
        {
            // A null value is replaced with DBNull.Value so the parameter binds as SQL NULL.
            if (coll is SqliteParameterCollection s)
                return s.AddWithValue(name, value ?? DBNull.Value);

            if (coll is MySqlParameterCollection m)
                return m.AddWithValue(name, value ?? DBNull.Value);

            // Any other provider's collection throws, so no parameter is silently dropped.
            throw new NotSupportedException("AddWithValue extension'ı için desteklenmeyen parameter collection: " + coll.GetType().FullName);
        }

        public static void Apply(this ParamList prms, DbCommand cmd)
        {
            // Pairs are added in list order, and duplicate names are passed on to the provider
            // unchanged.
            foreach (var (name, value) in prms)
                cmd.Parameters.AddWithValue(name, value);
        }
    }
}
