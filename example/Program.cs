/*
 * Runs a fixed sequence of data-access calls with hard-coded arguments and writes each result to
 * the console. Nothing is caught, so the first exception ends the run.
 */
using System;
using System.Collections;

namespace DALRAFEN.Example
{
    /// <summary>
    /// 示例：对 SQL Server 替身（example/seed.sql 的数据）调用几个作业，打印结果
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("CID02 的分类设置: " + string.Join(" | ", AutoNominate.Instance.LoadSettingCate("CID02").ToArray()));
            Console.WriteLine("跳码生成: " + AutoNominate.Instance.GenNominate("CID02"));
            Hashtable setting = BuyingReport.Instance.GetSetting("amy", "buying");
            // Hashtable enumeration order is not defined, so the settings may print in any order.
            foreach (DictionaryEntry e in setting)
                Console.WriteLine("报表设置 " + e.Key + " = " + e.Value);
            Console.WriteLine("新推广单号: " + PromotionBuilder.Instance.GenPromotionID("CID02"));
            Console.WriteLine("CW001 的连接: " + DBConnectString.GetConnectionByShop("CW001"));
        }
    }
}
