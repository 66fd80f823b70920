/*
 * Runs the built DivsCalculator program as a separate process in a fresh temporary folder, types
 * bet lines into its input and checks what it prints. Run drives one session that ends with x.
 * Last cuts the output down to the final listing, so checks see the pool after every line was
 * handled. The folder is kept between runs within a test, so a later Run sees what an earlier one
 * left.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace DivsCalculator.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The starters in listing order; starter n in a bet line is Names[n - 1].
        /// </summary>
        static readonly string[] Names = { "Frodo", "Sam", "Merry", "Pippin", "Aragorn", "Legolas", "Gimli", "Gandalf" };
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty working
        /// folder.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            // Deletes the folder with everything the program wrote in it.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Runs the built program in the test's folder as a user does: the lines are typed, then x.
        /// </summary>
        string Run(params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "DivsCalculator.dll"))
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // Every run sees the same locale, whatever the machine's own settings are.
            start.Environment["LANG"] = "en_AU.UTF-8";
            using (Process program = Process.Start(start))
            {
                // Each line, the closing x included, ends with a newline; ReadToEnd below returns
                // only once the program closes its output.
                program.StandardInput.Write(string.Join("\n", lines.Append("x")) + "\n");
                // Reading all output before WaitForExit keeps the program from blocking on a full
                // output pipe.
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// The dividends as the program last listed them.
        /// </summary>
        static string Last(string output)
        {
            // If the output has no Dividends heading, LastIndexOf gives -1 and Substring throws.
            return output.Substring(output.LastIndexOf("Dividends"));
        }

        static void AssertEmptyPool(string listing)
        {
            for (int i = 0; i < Names.Length; i++)
                Assert.Contains($"{i + 1} - {Names[i]} : Div $0.00 Inv $0.00", listing);
            Assert.Contains("Total investment : $0.00", listing);
        }

        [Fact]
        public void StartOnAnEmptyFolderListsTheStartersWithNoBets()
        {
            AssertEmptyPool(Run());
        }

        [Fact]
        public void BetOnOneStarterSetsItsDividendToThePoolOverItsInvestmentCutToTenCents()
        {
            string output = Run("1,30", "2,70");
            Assert.Contains("$30 is placed on Frodo", output);
            Assert.Contains("$70 is placed on Sam", output);
            // The pool is $100: 100 / 30 = 3.333 shows as $3.30, and 100 / 70 = 1.428 shows as
            // $1.40.
            Assert.Contains("1 - Frodo : Div $3.30 Inv $30.00", Last(output));
            Assert.Contains("2 - Sam : Div $1.40 Inv $70.00", Last(output));
            Assert.Contains("Total investment : $100.00", Last(output));
        }

        [Fact]
        public void NegativeAmountReducesABet()
        {
            // 50 then -20 leaves Frodo at $30; Sam has nothing to take $10 from, and all,-40 would
            // take Frodo below zero, so the pool ends unchanged by both.
            string output = Run("1,50", "1,-20", "2,-10", "all,-40");
            Assert.Contains("The bet amount can't take a starter's investment below zero.", output);
            // The $30 pool over Frodo's $30 gives $1.00.
            Assert.Contains("1 - Frodo : Div $1.00 Inv $30.00", Last(output));
            Assert.Contains("2 - Sam : Div $0.00 Inv $0.00", Last(output));
            Assert.Contains("Total investment : $30.00", Last(output));
        }

        [Fact]
        public void FieldBetPlacesTheAmountOnEveryStarter()
        {
            string output = Run("all,10");
            Assert.Contains("$10 is placed on all starters", output);
            for (int i = 0; i < Names.Length; i++)
                Assert.Contains($"{i + 1} - {Names[i]} : Div $8.00 Inv $10.00", Last(output));
            Assert.Contains("Total investment : $80.00", Last(output));
        }

        [Fact]
        public void RandomBetsPlaceUpToNineOrNinetyNineOnOneStarter()
        {
            string output = Run("r", "R");
            var bets = Regex.Matches(output, @"\$(\d+) is placed on (\w+)").Select(m => (Amount: int.Parse(m.Groups[1].Value), Name: m.Groups[2].Value)).ToList();
            Assert.Equal(2, bets.Count);
            Assert.InRange(bets[0].Amount, 1, 9);
            Assert.InRange(bets[1].Amount, 1, 99);
            Assert.All(bets, bet => Assert.Contains(bet.Name, Names));
            // Only the two random bets are in the pool, so its total is their sum.
            Assert.Contains($"Total investment : ${bets[0].Amount + bets[1].Amount}.00", Last(output));
        }

        [Fact]
        public void ClearEmptiesThePool()
        {
            AssertEmptyPool(Last(Run("1,30", "all,5", "c")));
        }

        [Fact]
        public void RestartReloadsTheBets()
        {
            Run("1,30", "2,70");
            // A run with no lines still lists the bets the previous run left in the folder.
            string output = Run();
            Assert.Contains("1 - Frodo : Div $3.30 Inv $30.00", output);
            Assert.Contains("2 - Sam : Div $1.40 Inv $70.00", output);
            Assert.Contains("Total investment : $100.00", output);
        }

        [Fact]
        public void RejectedLinesSayWhyAndLeaveThePoolAlone()
        {
            // Each line after 1,30 is refused; the checks below only require every message to
            // appear, not which line gave it.
            string output = Run("1,30", "abc", "9,10", "1,x", "1,2000");
            Assert.Contains("Invalid bet format.", output);
            Assert.Contains("The starter must be an integer between 1 and 8.", output);
            Assert.Contains("The bet amount must be an integer between 1 and 1000.", output);
            Assert.Contains("The bet amount must be an integer between -1000 and 1000.", output);
            Assert.Contains("1 - Frodo : Div $1.00 Inv $30.00", Last(output));
            Assert.Contains("Total investment : $30.00", Last(output));
        }
    }
}
