/*
 * Keeps the race state in static members backed by a RethinkDB "dividends" table in the "test"
 * database. The static constructor connects through the "example" factory configuration, creates
 * the database if needed, then either loads the stored starters ordered by number and sums their
 * investments into the total, or creates and seeds the table. DisplayDivs recomputes each dividend
 * and writes it back, and Clear zeroes them; both match list index i to StarterNum i+1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RethinkDb;
using System.Linq.Expressions;
    
namespace DivsCalculator
{
    static class Race
    {
        public static decimal TotalInvestment { get; set; }
        public static List<Starter> Starters { get; set; } = new List<Starter>();

        static IConnectionFactory connectionFactory;
        static IConnection conn;
        
        static Race()
        {
            connectionFactory = RethinkDb.Configuration.ConfigurationAssembler.CreateConnectionFactory("example");
            conn = connectionFactory.Get();

            // DbList returns database names, so "test" is created only when absent.
            if(!(conn.Run(Query.DbList()).Contains("test")))
                conn.Run(Query.DbCreate("test"));

            // Starter.Db points at "test", the same database the loading query reads.
            if ((conn.Run(Query.TableList(Starter.Db)).Contains("dividends")))
                foreach (var starter in conn.Run(Query.Db("test").Table<Starter>("dividends").OrderBy(t => t.StarterNum)))
                {
                    Starters.Add(starter);
                    TotalInvestment += starter.Investment;
                }
            else
                CreateTable();
        }

        public static void DisplayDivs()
        {
            Console.WriteLine("\nDividends");
            Console.WriteLine("=========");

            for (int i = 0; i < Starters.Count; i++)
            {
                 Starters[i].Dividend = 0;
                 // A starter with no investment keeps a zero dividend, which also avoids dividing
                 // by zero.
                 if (Starters[i].Investment>0) {
                     // Both steps truncate, never round: total 100 and investment 30 give 10000/30
                     // = 333.33, cut to 3.33, then 33.3 cut to 33, so a $3.3 dividend.
                     Starters[i].Dividend = Math.Truncate((TotalInvestment*100) / Starters[i].Investment)/100;
                     Starters[i].Dividend = Math.Truncate(Starters[i].Dividend*10) / 10;
                 }
                 Console.WriteLine("{0} - {2} : Div {1} Inv {3}", 
                    i+1, Starters[i].Dividend.ToString("C"), Starters[i].HorseName, Starters[i].Investment.ToString("C")
                 );
                 // Only Dividend and Investment are written; the row is found by StarterNum rather
                 // than by id.
                 conn.Run(Query.Update(Starter.Table.Filter(r => r.StarterNum == (i+1)), r => new Starter { Dividend = Starters[i].Dividend, Investment = Starters[i].Investment }));
            }
            Console.WriteLine("Total investment : {0}", TotalInvestment.ToString("C"));
        }

        public static void Clear()
        {
            // A new connection is taken from the factory and replaces the one opened at startup,
            // which is released first.
            conn.Dispose();
            conn = connectionFactory.Get();

            // Nothing is reset when the table does not exist.
            if ((conn.Run(Query.TableList(Starter.Db)).Contains("dividends")))
            {
                TotalInvestment = 0;
                for (int i = 0; i < Starters.Count; i++)
                {
                    Starters[i].Investment = 0;
                    Starters[i].Dividend = 0;
                    conn.Run(Query.Update(Starter.Table.Filter(r => r.StarterNum == (i + 1)), r => new Starter { Dividend = 0, Investment = 0 }));
                }
            }
        }

        static void CreateTable()
        {
            conn.Run(Query.TableCreate(Starter.Db, "dividends"));
            // Adds a secondary index on StarterNum, the field the updates filter on.
            conn.Run(Query.IndexCreate(Starter.Table, "index1", o => o.StarterNum));

            TotalInvestment = 0;

            List<string> names = new List<string> { "Frodo", "Sam", "Merry", "Pippin", "Aragorn", "Legolas", "Gimli", "Gandalf" };
            // Emptying the list first keeps starter numbers 1 to 8 matched to the names' order.
            Starters.Clear();
            
            for (int i = 0; i < names.Count; i++)
            {
                var starter = new Starter { StarterNum = i+1, Dividend = 0, Investment = 0, HorseName = names[i] };
                Starters.Add(starter);
                // Id is still the empty Guid, which EmitDefaultValue = false leaves out, so
                // RethinkDB generates the key.
                conn.Run(Query.Insert(Starter.Table, starter));
            }
        }
    }
}
