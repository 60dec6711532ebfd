/*
 * Tests SqlServer on throwaway tables, each test rebuilding its own table so it starts from one
 * row with Id 1, Code 'a' and Hits 0. The assertions fix the helper's contract: Scalar gives a
 * value as text, or an empty string when no row matches, and Scalar and Execute both let
 * SqlException through for a missing table. Recordset yields rows whose Id reads as long, and
 * Execute with true returns the new identity, or 0 when nothing is inserted.
 */
using System.Data.SqlClient;
using Xunit;

namespace telraVik.ShortUrl
{
    public class SqlServerTests
    {
        /// <summary>
        /// Each test passes its own table name, so tests don't see one another's rows.
        /// </summary>
        private static void CreateTable(string name)
        {
            SqlServer.Execute("DROP TABLE IF EXISTS " + name);
            SqlServer.Execute("CREATE TABLE " + name + " (Id INT IDENTITY(1,1) PRIMARY KEY, Code NVARCHAR(16), Hits INT, Data IMAGE)");
            SqlServer.Execute("INSERT INTO " + name + " (Code, Hits) VALUES ('a', 0)");
        }

        private static Params Code(string code)
        {
            Params arrParams = new Params();
            arrParams.Add("@Code", code);
            return arrParams;
        }

        [Fact]
        public void ScalarReadsOneValueAsText()
        {
            CreateTable("ScalarUrls");

            Assert.Throws<SqlException>(() => SqlServer.Scalar("SELECT * FROM Missing"));
            Assert.Throws<SqlException>(() => SqlServer.Execute("SELECT * FROM Missing"));
            // Scalar takes the value from the SELECT after the UPDATE, so Hits goes from 0 to 1
            // and comes back as "1".
            Assert.Equal("1", SqlServer.Scalar("UPDATE ScalarUrls SET Hits = Hits + 1; SELECT Hits FROM ScalarUrls"));
            Assert.Equal("1", SqlServer.Scalar("SELECT Hits FROM ScalarUrls WHERE Code = @Code", Code("a")));
            Assert.Equal("", SqlServer.Scalar("SELECT Hits FROM ScalarUrls WHERE Code = @Code", Code("z")));
        }

        [Fact]
        public void RecordsetReadsRows()
        {
            CreateTable("ListUrls");
            SqlServer.Execute("INSERT INTO ListUrls (Code) VALUES ('b')");

            Assert.Equal(2, SqlServer.Recordset("SELECT Code FROM ListUrls").Rows.Count);
            Assert.Equal(2L, SqlServer.Recordset("SELECT Id FROM ListUrls WHERE Code = @Code", Code("b")).Rows[0]["Id"]);
        }

        [Fact]
        public void ExecuteReturnsEachNewIdAndZeroWithoutInsert()
        {
            CreateTable("NewUrls");

            Assert.Equal(2, SqlServer.Execute("INSERT INTO NewUrls (Code) VALUES (@Code)", Code("b"), true));
            // A null code still inserts a row, so the id advances to 3.
            Assert.Equal(3, SqlServer.Execute("INSERT INTO NewUrls (Code) VALUES (@Code)", Code(null), true));
            // Neither this UPDATE nor the SELECT below inserts a row, so both return 0 even with
            // true.
            Assert.Equal(0, SqlServer.Execute("UPDATE NewUrls SET Hits = 1 WHERE Code = @Code", Code("a"), true));
            Assert.Equal(0, SqlServer.Execute("SELECT Id FROM NewUrls WHERE Code = @Code", Code(""), true));
        }

        [Fact]
        public void BinaryValueGoesInAndComesBack()
        {
            CreateTable("BinaryUrls");
            byte[] data = { 0, 1, 127, 128, 255 };
            Params arrParams = new Params();
            arrParams.Add("@Data", data, true);

            SqlServer.Execute("UPDATE BinaryUrls SET Data = @Data", arrParams);

            Assert.Equal(data, SqlServer.Recordset("SELECT Data FROM BinaryUrls").Rows[0]["Data"]);
        }
    }
}
