using System.Linq;
using Torbelio.Sap2000;

namespace SyviNix
{
    /// <summary>
    /// Reads and writes a table on an ETABS model through its DatabaseTables API. A write
    /// applies the edited table back to the model and keeps ETABS' own log of that apply.
    /// </summary>
    public sealed class EtabsTables
    {
        private readonly ETABSv1.cSapModel _m;

        /// <summary>The last apply's log, exactly as ETABS reported it.</summary>
        public string LastLog { get; private set; } = "";

        public EtabsTables(ETABSv1.cSapModel model)
        {
            _m = model;
        }

        /// <summary>
        /// Reads a table. <paramref name="editing"/> reads the table FOR EDITING —
        /// unfiltered, carrying its <see cref="EtabsTableData.Version"/> — which is the
        /// only read that can then be written back. A display read returns the rows ETABS
        /// would print, with any filters applied.
        /// </summary>
        public EtabsTableData Read(string key, bool editing, string group = "", string[] fields = null)
        {
            int version = 0;
            int count = 0;
            string[] headings = null;
            string[] data = null;
            string[] shown = fields ?? new string[0];

            int r = editing
                ? _m.DatabaseTables.GetTableForEditingArray(key, group ?? "", ref version, ref headings, ref count, ref data)
                : _m.DatabaseTables.GetTableForDisplayArray(key, ref shown, group ?? "", ref version, ref headings, ref count, ref data);

            // A nonzero return or missing headings gives null. Edit reports that as "no editable
            // table".
            if (r != 0 || headings == null) return null; // table unknown to this ETABS build

            var t = new EtabsTableData { ReturnCode = r, Key = key, Version = version, Fields = headings };
            int n = headings.Length;
            if (n == 0 || data == null) return t;
            // Rows are cut from the flat array in steps of the heading count, and a row is taken
            // only while all of its cells fit. A short array drops the trailing rows rather than
            // throwing.
            for (int i = 0; i < count && (i + 1) * n <= data.Length; i++)
            {
                var row = new string[n];
                System.Array.Copy(data, i * n, row, 0, n);
                t.Rows.Add(row);
            }
            return t;
        }

        /// <summary>
        /// Writes one row in place of the row whose <paramref name="keyField"/> holds
        /// <paramref name="keyValue"/>. A row without that field takes the key there: "EQX" with
        /// { C = 0.2 } replaces the row named EQX.
        /// </summary>
        public int Upsert(string key, string keyField, string keyValue,
                          System.Collections.Generic.Dictionary<string, string> row) =>
            Edit(key, keyField, new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> { keyField == null || Value(row, keyField) != null ? row : new System.Collections.Generic.Dictionary<string, string>(row) { [keyField] = keyValue } }, false).ReturnCode;

        /// <summary>Edits one table and applies it back.</summary>
        public EtabsTableEdit Edit(string key, string keyField,
                                   System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> rows, bool replaceAll)
        {
            var res = new EtabsTableEdit();

            var table = Read(key, editing: true);
            if (table == null)
            {
                res.ReturnCode = 1;
                res.Log = $"ETABS has no editable table «{key}».";
                return res;
            }

            // Column order is ETABS' own fields, and every column the engine needs exists.
            var cols = table.Fields.ToList();
            foreach (var row in rows)
                foreach (var f in row.Keys)
                    if (!cols.Any(c => string.Equals(c, f, System.StringComparison.OrdinalIgnoreCase)))
                        cols.Add(f);

            // The table as it stands, plus these entities (or a full replacement).
            var edited = new System.Collections.Generic.List<string[]>();
            if (!replaceAll)
            {
                // Without a key field every existing row is kept.
                var keys = new System.Collections.Generic.HashSet<string>(
                    rows.Select(r => Value(r, keyField) ?? ""), System.StringComparer.Ordinal);
                foreach (var line in table.Rows)
                {
                    var k = table.Get(line, keyField) ?? "";
                    // Existing rows whose key matches an incoming row are dropped here, and the
                    // incoming version is appended at the end. A null keyField keeps every old
                    // row, so the new rows are simply added. A row with no key value counts as ""
                    // and replaces any existing row with an empty key.
                    if (keyField != null && keys.Contains(k)) continue;
                    var wide = new string[cols.Count];
                    // Old rows are padded with "" for the columns added above, so every row has
                    // cols.Count cells.
                    for (int c = 0; c < wide.Length; c++) wide[c] = c < line.Length ? line[c] : "";
                    edited.Add(wide);
                }
            }
            foreach (var row in rows)
            {
                var line = new string[cols.Count];
                // Fields the row lacks are written as "". Dictionary keys are matched to columns
                // without regard to case.
                for (int c = 0; c < line.Length; c++) line[c] = Value(row, cols[c]) ?? "";
                edited.Add(line);
            }

            // The rows are flattened row by row, so the array length is edited.Count × cols.Count.
            // For example, 3 rows of 4 columns give 12 cells.
            var flat = edited.SelectMany(r => r).ToArray();
            var fields = cols.ToArray();
            int version = table.Version;
            // The version comes from the editing read, which is the only read that can be written
            // back.
            int written = _m.DatabaseTables.SetTableForEditingArray(key, ref version, ref fields, edited.Count, ref flat);
            if (written != 0)
            {
                // The pending edit is cancelled so a rejected table is not carried into a later
                // ApplyEditedTables.
                _m.DatabaseTables.CancelTableEditing();
                res.ReturnCode = written;
                res.Log = $"ETABS would not take the rows for «{key}».";
                return res;
            }

            int fatal = 0, errors = 0, warnings = 0;
            int info = 0;
            string log = "";
            int applied = _m.DatabaseTables.ApplyEditedTables(true, ref fatal, ref errors, ref warnings, ref info, ref log);

            LastLog = log ?? "";
            // A zero API return still counts as failure when ETABS reports any fatal or error
            // entries. Warnings alone leave it at 0.
            res.ReturnCode = applied != 0 ? applied : (fatal > 0 || errors > 0 ? 1 : 0);
            res.Fatal = fatal;
            res.Errors = errors;
            res.Warnings = warnings;
            res.Log = Short(log);
            return res;
        }

        /// <summary>The table keys this ETABS build carries — the mapping's input.</summary>
        public System.Collections.Generic.List<EtabsTableInfo> Available()
        {
            int n = 0;
            string[] keys = null, names = null;
            int[] import = null;
            bool[] empty = null;
            var result = new System.Collections.Generic.List<EtabsTableInfo>();

            if (_m.DatabaseTables.GetAllTables(ref n, ref keys, ref names, ref import, ref empty) != 0)
                return result;

            // Each array is bounds-checked on its own. A missing name falls back to the key, and a
            // missing import flag falls back to 0.
            for (int i = 0; i < n && keys != null && i < keys.Length; i++)
                result.Add(new EtabsTableInfo
                {
                    Key = keys[i],
                    Name = names != null && i < names.Length ? names[i] : keys[i],
                    Import = import != null && i < import.Length ? import[i] : 0,
                    Empty = empty != null && i < empty.Length && empty[i]
                });
            return result;
        }

        private static string Value(System.Collections.Generic.Dictionary<string, string> row, string field)
        {
            // Without a field name there is no value. This is what lets a null keyField fall
            // through to "".
            if (field == null) return null;
            foreach (var kv in row)
                if (string.Equals(kv.Key, field, System.StringComparison.OrdinalIgnoreCase))
                    return kv.Value;
            return null;
        }

        /// <summary>ETABS' error and warning lines, for the apply's report.</summary>
        private static string Short(string log)
        {
            if (string.IsNullOrWhiteSpace(log)) return "";
            var keep = log
                .Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim())
                .Where(l => l.Length > 0)
                .Where(l => l.IndexOf("error", System.StringComparison.OrdinalIgnoreCase) >= 0
                         || l.IndexOf("warning", System.StringComparison.OrdinalIgnoreCase) >= 0
                         || l.IndexOf("not ", System.StringComparison.OrdinalIgnoreCase) >= 0)
                .Take(8);
            return string.Join(" | ", keep);
        }
    }
}
