/*
 * Demonstrates the SqlServer helper on a ShortUrls table. It recreates the table, inserts three
 * codes through parameters and prints the ids returned, and looks up one target with Scalar. It
 * then lists all rows with Recordset, stores a byte array in the Icon column and reads it back.
 * Each step relies on the rows left by the steps before it.
 */
using System;
using System.Data;

namespace telraVik.ShortUrl
{
    internal class Program
    {
        static void Main()
        {
            SqlServer.Execute("DROP TABLE IF EXISTS ShortUrls");
            // Dropping the table first lets the demo rerun, and on the fresh IDENTITY(1,1) table
            // the loop's inserts get ids 1, 2 and 3.
            SqlServer.Execute("CREATE TABLE ShortUrls (Id INT IDENTITY(1,1) PRIMARY KEY, Code NVARCHAR(16), Target NVARCHAR(400), Icon IMAGE)");

            string[] codes = { "home", "docs", "news" };
            foreach (string code in codes)
            {
                Params arrParams = new Params();
                arrParams.Add("@Code", code);
                arrParams.Add("@Target", "https://example.org/" + code);
                // Passing true makes Execute return the new row's Id, as the tests expect.
                int id = SqlServer.Execute("INSERT INTO ShortUrls (Code, Target) VALUES (@Code, @Target)", arrParams, true);
                Console.WriteLine("inserted {0} with id {1}", code, id);
            }

            Params byCode = new Params();
            byCode.Add("@Code", "docs");
            Console.WriteLine("docs -> {0}", SqlServer.Scalar("SELECT Target FROM ShortUrls WHERE Code = @Code", byCode));

            foreach (DataRow row in SqlServer.Recordset("SELECT Id, Code, Target FROM ShortUrls ORDER BY Id").Rows)
            {
                Console.WriteLine("row {0}: {1} -> {2}", row["Id"], row["Code"], row["Target"]);
            }

            Params icon = new Params();
            // The extra true is passed for this byte array, as the tests do for their IMAGE
            // column.
            icon.Add("@Icon", new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x00, 0xFF }, true);
            icon.Add("@Code", "home");
            SqlServer.Execute("UPDATE ShortUrls SET Icon = @Icon WHERE Code = @Code", icon);
            // Rows[0] relies on the 'home' row inserted by the first loop.
            byte[] stored = (byte[])SqlServer.Recordset("SELECT Icon FROM ShortUrls WHERE Code = 'home'").Rows[0]["Icon"];
            Console.WriteLine("icon of home: {0}", BitConverter.ToString(stored));
        }
    }
}
