/*
 * Checks the MYSQL query helpers and two lookups against a database that the static constructor
 * fills from schema.sql before any test runs. Each test inserts rows with keys of its own (IDs 101
 * to 103, 201 and 202, user u1), so tests sharing one database do not see each other's rows. The
 * assembly-wide attribute in Boxes.cs turns off parallel tests, so the static MYSQL settings are
 * never changed by two tests at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Xunit;

namespace brivatro.Tests
{
    /// <summary>
    /// Helpers that run through the SQL Server stand-in (stubs/sqlserver.py), which the README's
    /// test command starts on a fresh database and names in BRIVATRO_CONN01.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Runs once, before the first test in this class. Conn01 must be set before NonQuery is
        /// called, because none of the helpers takes a connection argument. The schema must exist
        /// before any test inserts rows.
        /// </summary>
        static DatabaseTests()
        {
            MYSQL.Conn01 = Environment.GetEnvironmentVariable("BRIVATRO_CONN01");
            MYSQL.NonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
        }

        [Fact]
        public void QueryHelpers_ReadBackStoredRows()
        {
            // Three value tuples give a count of 3. Row 103 stores NULL for Location_X so that the
            // table check below can see DBNull.
            Assert.Equal(3, MYSQL.NonQuery("INSERT INTO [dbo].[T_DSJ_DXPT_Location_config] VALUES (101, 1.5, 2.5), (102, 3.25, 4), (103, NULL, 6)"));
            // The result comes back as text, so the decimal 3.25 is compared with the string
            // "3.25".
            Assert.Equal("3.25", MYSQL.Scalar("SELECT [Location_X] FROM [dbo].[T_DSJ_DXPT_Location_config] WHERE ID=102"));
            // The list keeps the row order of the query, so ORDER BY ID DESC gives 103, 102, 101.
            Assert.Equal(new List<string> { "103", "102", "101" },
                MYSQL.shuzu("SELECT ID FROM [dbo].[T_DSJ_DXPT_Location_config] WHERE ID BETWEEN 101 AND 103 ORDER BY ID DESC"));
            // With ORDER BY ID, row index 2 is ID 103, and its NULL Location_X is checked against
            // DBNull.Value rather than null or 0.
            DataTable table = MYSQL.dt("SELECT ID, [Location_X] FROM [dbo].[T_DSJ_DXPT_Location_config] WHERE ID BETWEEN 101 AND 103 ORDER BY ID");
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("Location_X", table.Columns[1].ColumnName);
            Assert.Equal(1.5, Convert.ToDouble(table.Rows[0][1]));
            Assert.Equal(DBNull.Value, table.Rows[2][1]);
        }

        [Fact]
        public void QueryHelpers_GiveTheirFailureValuesOnFailingSql()
        {
            // A bad table name must not throw. The expected values are 0 rows, the text " -1" with
            // its leading space, an empty list, and a table with no columns or rows.
            Assert.Equal(0, MYSQL.NonQuery("DELETE FROM no_such_table"));
            Assert.Equal(" -1", MYSQL.Scalar("SELECT x FROM no_such_table"));
            Assert.Empty(MYSQL.shuzu("SELECT x FROM no_such_table"));
            DataTable table = MYSQL.dt("SELECT x FROM no_such_table");
            Assert.Empty(table.Columns);
            Assert.Empty(table.Rows);
        }

        [Fact]
        public void LocationDT_GivesTheCentreOfAMap()
        {
            // Two maps are inserted so that the lookup has to choose by ID. The values 113.25 and
            // 23.125 are exact in binary floating point, so comparing the doubles for equality
            // holds.
            MYSQL.NonQuery("INSERT INTO [dbo].[T_DSJ_DXPT_Location_config] VALUES (201, 113.25, 23.125), (202, 1, 2)");
            DataTable centre = MYSQL.LocationDT(201);
            Assert.Equal(1, centre.Rows.Count);
            Assert.Equal(113.25, Convert.ToDouble(centre.Rows[0]["Location_X"]));
            Assert.Equal(23.125, Convert.ToDouble(centre.Rows[0]["Location_Y"]));
        }

        [Fact]
        public void QX_RefusesWithoutARow_WithAnExpiredEndtime_AndWithAnEndtimeThatDoesNotDecode()
        {
            // MjAwMC0wMS0wMSAwMDowMDowMA== is Base64 of "2000-01-01 00:00:00".
            MYSQL.NonQuery("INSERT INTO [dbo].[LYY_USERQX] VALUES ('u1', 'expired', 'MjAwMC0wMS0wMSAwMDowMDowMA=='), ('u1', 'garbled', 'not a date!')");
            // The three calls below run as user u1: one name has no row, one has an Endtime in
            // 2000, and one has an Endtime that is not Base64.
            MYSQL.UserID = "u1";
            // This proves that the stored value decodes, so the 0 for "expired" below comes from
            // the date and not from a decoding error.
            Assert.Equal("2000-01-01 00:00:00", MD5MY.Decode(MYSQL.Scalar("SELECT Endtime FROM [dbo].[LYY_USERQX] WHERE FUserID='u1' AND CSname='expired'")));
            Assert.Equal(0, MYSQL.QX("no row"));
            Assert.Equal(0, MYSQL.QX("expired"));
            Assert.Equal(0, MYSQL.QX("garbled"));
        }
    }
}
