/*
 * Runs a console loop that shows the current dividends, reads one bet per line, checks it, and
 * adds the amount to one starter or to every starter while keeping Race.TotalInvestment in step.
 * All race state lives in Race's static members, so the first call to Race.DisplayDivs also runs
 * Race's static constructor, which connects to the database and loads or seeds the starters. Bad
 * input prints a message and the loop simply asks again.
 */
using System;
using System.Linq;

namespace DivsCalculator
{
    class Program
    {
        static void Main(string[] args)
        {
            Random random = new Random();

            while (true)
            {
                Race.DisplayDivs();

                bool field;
                int starterNum = 0, investment;

                Console.WriteLine("\nEnter bet as 'starter,amount' (r=random $10, R=random $100, c=clear, x=exit)");
                string betLine = Console.ReadLine();
                // ReadLine returns null once input ends, so end of input exits the same way as
                // "x".
                if (betLine == null || betLine == "x") break;
                if (betLine == "c") { Race.Clear(); continue; }
                // Random.Next excludes its upper bound, so the starter is 1 to 8 and the amount 1
                // to 9, or 1 to 99 for "R".
                if (betLine == "r") betLine = random.Next(1, 9) + "," + random.Next(1, 10);
                if (betLine == "R") betLine = random.Next(1, 9) + "," + random.Next(1, 100);

                // Validate has already printed the reason on failure; continue redisplays the
                // dividends before the next prompt.
                if (!Validate(betLine, out field, out starterNum, out investment)) continue;
                if (field)
                {
                    // A field bet adds the amount to each starter and the total once per starter,
                    // e.g. $5 across 8 starters raises the total by $40.
                    for (int i = 0; i < Race.Starters.Count; i++)
                    {
                        Race.Starters[i].Investment += investment;
                        Race.TotalInvestment += investment;
                    }
                    Console.WriteLine("${0} is placed on all starters", investment);
                }
                else
                {
                    // Starter numbers are 1-based while the list is 0-based.
                    Race.Starters[starterNum - 1].Investment += investment;
                    Race.TotalInvestment += investment;
                    Console.WriteLine("${1} is placed on {0}", Race.Starters[starterNum - 1].HorseName, investment);
                }
            }
        }

        /// <summary>
        /// The input must be exactly two comma-separated parts: "all" or a starter number, then a
        /// whole-dollar amount. Negative amounts down to -1000 pass, so a bet can be reduced, but no
        /// starter's investment may go below zero.
        /// </summary>
        static bool Validate(string betline, out bool field, out int starter, out int investment)
        {
            string message = "";
            string[] parts = betline.Split(',');
            starter = 0;
            investment = 0;
            field = false;

            if (parts.Length != 2)
                message = "Invalid bet format.";
            else
            {
                // Only the exact lower-case text "all" selects a field bet.
                field = parts[0] == "all";
                if (!field && !Int32.TryParse(parts[0], out starter))
                    message = "The starter must be an integer between 1 and 8.";
                else if (!field && (starter < 1 || starter > 8))
                    message = "The starter must be an integer between 1 and 8.";
                else if (!Int32.TryParse(parts[1], out investment))
                    message = "The bet amount must be an integer between 1 and 1000.";
                else if(investment < -1000 || investment > 1000)
                    message = "The bet amount must be an integer between -1000 and 1000.";
                else if ((field ? Race.Starters.Min(s => s.Investment) : Race.Starters[starter - 1].Investment) + investment < 0)
                    message = "The bet amount can't take a starter's investment below zero.";
            }

            // An empty message means every check passed.
            if (message.Length == 0)
                return true;
            else
            {
                Console.WriteLine(message);
                return false;
            }
        }
    }
}
