using System;
using System.Data;
using System.IO;

namespace brivatro
{
    /// <summary>
    /// Uses MYSQL as the program does, against the stand-ins that "bash run.sh example" starts.
    /// The argument is the Conn01 connection string.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            MYSQL.Conn01 = args[0];
            MYSQL.Conn02 = 1;
            MYSQL.NonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));

            MYSQL.NonQuery("INSERT INTO [dbo].[T_DSJ_DXPT_Location_config] VALUES (1, 113.264, 23.129), (2, 116.397, 39.909)");
            DataTable centre = MYSQL.LocationDT(2);
            Console.WriteLine("map 2 centre: " + centre.Rows[0]["Location_X"] + ", " + centre.Rows[0]["Location_Y"]);

            MYSQL.UserID = "demo";
            Console.WriteLine("QX(导出) for a user with no row: " + MYSQL.QX("导出"));

            Console.WriteLine("image of AttrID 1001: " + MYSQL.GETimage("1001"));

            Console.WriteLine("SMS: " + MYSQL.RTXXTZ("13800000001", "会议通知"));
        }
    }
}
