/*
 * Keeps trend builds in a SQLite database file. The constructor opens or creates the file, makes
 * both tables if they are missing and loads every stored build into Builds. Append writes new
 * builds in one transaction and then adds them to that list. Each build row gets an autoincrement
 * Id, which its item rows point to through BuildRef, and items are numbered by their index within
 * the build. The connection stays open for the object's life, so Dispose must be called to release
 * the file.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace GarreTor.Framework.Models.Trends
{
    /// <summary>
    /// A trend file in database format: one row per build and one per item and metric (one row
    /// without a metric for an item without values). Items are told apart by their place in the build.
    /// </summary>
    public class TrendCoverageDataSqLite : TrendCoverageData
    {
        /// <summary>
        /// The 16 bytes every SQLite database file starts with, the last a zero byte; IsValidFile
        /// compares a file's first bytes against it.
        /// </summary>
        private const string Header = "SQLite format 3\0";
        private readonly SqliteConnection _connection;

        public TrendCoverageDataSqLite(string path)
        {
            _connection = new SqliteConnection("Data Source=" + path);
            _connection.Open();
            // IF NOT EXISTS lets the same steps serve a new file and a file that already holds
            // builds; an existing table is left as it is.
            Execute("CREATE TABLE IF NOT EXISTS Builds (Id INTEGER PRIMARY KEY AUTOINCREMENT, BuildId TEXT, BuildDate TEXT, TestsFailed INTEGER)");
            Execute("CREATE TABLE IF NOT EXISTS Items (BuildRef INTEGER, Item INTEGER, Level TEXT, Name TEXT, Metric TEXT, Value REAL)");
            // Loading here makes Builds mirror the file from construction on, so Append only has
            // to add what it writes.
            ReadBuilds();
        }

        /// <summary>
        /// True only for a file that starts with the database header; false for XML or a missing
        /// file.
        /// </summary>
        public static bool IsValidFile(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            // Header.Length is 16 and ASCII maps each character to one byte, so the buffer holds
            // exactly as many bytes as the header.
            var buffer = new byte[Header.Length];
            using (var stream = File.OpenRead(path))
            {
                // A file shorter than the header cannot be a database, so it is reported as not
                // valid without comparing.
                if (stream.Read(buffer, 0, buffer.Length) != buffer.Length)
                {
                    return false;
                }
            }
            return Encoding.ASCII.GetString(buffer) == Header;
        }

        /// <summary>
        /// Adds every build of the source to this file, after the ones already here.
        /// </summary>
        public void Append(TrendCoverageData source)
        {
            // All builds go in one transaction; if any insert throws, the transaction is disposed
            // without Commit and rolled back, so the file gets none of them.
            using (var transaction = _connection.BeginTransaction())
            {
                foreach (var build in source.Builds)
                {
                    Insert(build);
                }
                transaction.Commit();
            }
            // The in-memory list grows only after the commit succeeds, which keeps Builds in step
            // with the file.
            Builds.AddRange(source.Builds);
        }

        private void Insert(TrendBuild build)
        {
            long id;
            // Both statements run in one command, so ExecuteScalar returns the rowid of the build
            // just inserted, and that rowid becomes BuildRef on the build's item rows.
            using (var command = Command("INSERT INTO Builds (BuildId, BuildDate, TestsFailed) VALUES (@id, @date, @failed); SELECT last_insert_rowid();"))
            {
                command.Parameters.AddWithValue("@id", build.BuildId);
                // The round-trip "o" format keeps full precision and the DateTime kind, which
                // ReadBuilds restores with RoundtripKind.
                command.Parameters.AddWithValue("@date", build.Date.ToString("o", CultureInfo.InvariantCulture));
                command.Parameters.AddWithValue("@failed", build.TestsFailed ? 1 : 0);
                id = Convert.ToInt64(command.ExecuteScalar());
            }
            for (int i = 0; i < build.Items.Count; i++)
            {
                var item = build.Items[i];
                // One pair is made per metric, and an item with no values yields a single pair of
                // nulls so it still gets a row. Example: item 2 with SymbolCoverage 92.5 and
                // BranchCoverage 80 gives two rows with Item 2, while an item without values gives
                // one row with null Metric and Value.
                var values = item.Values.Select(v => new object[] { v.Key.ToString(), v.Value }).DefaultIfEmpty(new object[] { DBNull.Value, DBNull.Value });
                foreach (var value in values)
                {
                    using (var command = Command("INSERT INTO Items (BuildRef, Item, Level, Name, Metric, Value) VALUES (@build, @item, @level, @name, @metric, @value)"))
                    {
                        command.Parameters.AddWithValue("@build", id);
                        // The loop index, not the name, identifies the item, so two items with the
                        // same name stay separate.
                        command.Parameters.AddWithValue("@item", i);
                        // Level and metric are stored by enum name, which ReadItems parses back.
                        command.Parameters.AddWithValue("@level", item.Level.ToString());
                        command.Parameters.AddWithValue("@name", item.Name);
                        command.Parameters.AddWithValue("@metric", value[0]);
                        command.Parameters.AddWithValue("@value", value[1]);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private void ReadBuilds()
        {
            // Ordering by the autoincrement Id returns builds in the order they were inserted.
            using (var command = Command("SELECT Id, BuildId, BuildDate, TestsFailed FROM Builds ORDER BY Id"))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var build = new TrendBuild
                    {
                        BuildId = reader.GetString(1),
                        Date = DateTime.Parse(reader.GetString(2), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                        TestsFailed = reader.GetInt64(3) != 0
                    };
                    // Each build's items are read as soon as its row is reached, using a second
                    // command on the same connection.
                    ReadItems(reader.GetInt64(0), build);
                    Builds.Add(build);
                }
            }
        }

        private void ReadItems(long buildRef, TrendBuild build)
        {
            // Ordering by Item keeps all rows of one item together, and rowid within an item keeps
            // its metrics in insert order.
            using (var command = Command("SELECT Item, Level, Name, Metric, Value FROM Items WHERE BuildRef = @build ORDER BY Item, rowid"))
            {
                command.Parameters.AddWithValue("@build", buildRef);
                using (var reader = command.ExecuteReader())
                {
                    TrendItem item = null;
                    // -1 matches no stored index, so the first row always starts a new item.
                    long ordinal = -1;
                    while (reader.Read())
                    {
                        // A change of index starts the next item, and its Level and Name come from
                        // its first row; Enum.Parse throws if a stored name is not a member.
                        if (reader.GetInt64(0) != ordinal)
                        {
                            ordinal = reader.GetInt64(0);
                            item = new TrendItem { Level = (TrendLevel)Enum.Parse(typeof(TrendLevel), reader.GetString(1)), Name = reader.GetString(2) };
                            build.Items.Add(item);
                        }
                        // The null-metric row of an item without values creates the item but adds
                        // nothing to it.
                        if (!reader.IsDBNull(3))
                        {
                            item.Values[(TrendCoverageMetric)Enum.Parse(typeof(TrendCoverageMetric), reader.GetString(3))] = reader.GetDouble(4);
                        }
                    }
                }
            }
        }

        private SqliteCommand Command(string sql)
        {
            return new SqliteCommand(sql, _connection);
        }

        private void Execute(string sql)
        {
            using (var command = Command(sql))
            {
                command.ExecuteNonQuery();
            }
        }

        public override void Dispose()
        {
            // Closes the file; Builds keeps the data already loaded.
            _connection.Dispose();
        }
    }
}
