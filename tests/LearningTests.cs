/*
 * Trains whole systems and checks that they learn, then works single credit-assignment steps by
 * hand on seeded populations. The multiplexer runs reuse Program.Train and the corridor runs
 * Environments.CorridorEpisode, each taking the best of three fresh runs because the systems draw
 * from an unseeded generator. The bars are shares of exploit steps or episodes late in training.
 * The hand-worked tests seed known rules and compare payoffs and strengths against traced numbers.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace ClassifierSystems.Tests
{
    using ClassifierSystems;

    public class LearningTests
    {
        [Fact]
        public void XcsLearnsTheSixMultiplexer()
        {
            // Train scores only the exploit steps of the last 1000 steps, so each run's accuracy
            // rests on 500 answers.
            double accuracy = Environments.BestOfThree(() =>
            {
                XCSClassifierSystem xcs = new XCSClassifierSystem(400, 6, 1);
                return Example.Program.Train(xcs, w => xcs.Work = w, 20000);
            });

            Assert.True(accuracy >= 0.8, "exploit accuracy " + accuracy);
        }

        [Fact]
        public void XcsLearnsACorridorWithDelayedReward()
        {
            // One generator is shared by the three runs and draws only the start cells.
            Random rand = new Random();
            double shortest = Environments.BestOfThree(() =>
            {
                XCSClassifierSystem xcs = new XCSClassifierSystem(200, 3, 1);
                int fewest = 0;
                for (int episode = 0; episode < 2000; episode++)
                {
                    bool exploit = episode % 2 == 1;
                    xcs.Work = exploit ? CFSWork.Exploits : CFSWork.Explores;
                    // Starts are cells 0 to 3; the goal, cell 4, is never a start.
                    int start = rand.Next(4);
                    int steps = Environments.CorridorEpisode(xcs, start);
                    // Moving right gains one cell a step, so 4 - start is the fewest steps. Only
                    // exploit episodes among the last 400 count, which makes 200 of them, hence
                    // the divisor.
                    if (exploit && episode >= 1600 && steps == 4 - start) fewest++;
                }
                return fewest / 200.0;
            });

            // Walking at random, about a quarter of the episodes would take the fewest steps.
            Assert.True(shortest >= 0.75, "share of exploit episodes in the fewest steps " + shortest);
        }

        [Fact]
        public void ZcsLearnsTheSixMultiplexer()
        {
            double accuracy = Environments.BestOfThree(() =>
            {
                ZCSClassifierSystem zcs = new ZCSClassifierSystem(400, 6, 1);
                return Example.Program.Train(zcs, w => zcs.Work = w, 20000);
            });

            // Exploits in the ZCS still picks by roulette over strength, so the bar is lower.
            Assert.True(accuracy >= 0.62, "exploit accuracy " + accuracy);
        }

        [Fact]
        public void GaSubsumptionKeepsThePopulationCountEqualToTheNumerosities()
        {
            // A run that settles on a poor rule set may subsume nothing, so up to three are made.
            bool subsumed = false;
            for (int run = 0; run < 3 && !subsumed; run++)
            {
                XCSClassifierSystem xcs = new XCSClassifierSystem(400, 6, 1);
                // Work is never set here, so every step runs in the system's default mode.
                for (int step = 0; step < 15000; step++)
                {
                    System.Collections.BitArray state = Environments.RandomState(6);
                    xcs.ReceiveReward(xcs.DetermineAction(state)[0] == Example.Program.Multiplexer(state) ? 1000 : 0);
                    xcs.Reset();
                    // The test takes this text in the GA log as the sign that a subsumption
                    // happened.
                    subsumed |= xcs.LogLastGAInvocation.Contains(" ! T");
                }

                int sum = 0;
                // Each population line ends in "/ numerosity", with an optional carriage return
                // for Windows line ends. Their sum must equal PopulationSize, so the copies
                // counted and the copies removed by subsumption and deletion must agree.
                foreach (Match m in Regex.Matches(xcs.PopulationToString(), @" / (\d+)\r?$", RegexOptions.Multiline))
                    sum += int.Parse(m.Groups[1].Value);
                Assert.Equal(sum, xcs.PopulationSize);
                Assert.True(xcs.PopulationSize <= xcs.PopulationLimit);
            }
            Assert.True(subsumed);
        }

        [Fact]
        public void XcsCreditsThePreviousActionSetWithTheDiscountedBestPrediction()
        {
            SeededXCS xcs = new SeededXCS(10, 2, 1) { Work = CFSWork.Exploits };
            XCSClassifier first = xcs.Add("00", "0", 10, 10, 1);
            // This rule's prediction of 100 is the only entry in the second step's prediction
            // array, so it is the maximum used to credit the first rule.
            xcs.Add("01", "0", 100, 0, 1);
            xcs.DetermineAction(Environments.Bits("00"));
            xcs.ReceiveReward(0);
            xcs.DetermineAction(Environments.Bits("01"));
            xcs.ReceiveReward(0);

            // 0 + 0.71 * 100, taken whole on the first update.
            Assert.Equal(71, first.Payoff, 6);
            Assert.Equal(1, first.Experience);
        }

        [Fact]
        public void ZcsPaysTheBidToThePreviousActionSetAndTaxesTheRestOfTheMatchSet()
        {
            // With no exploration and no GA, the step's outcome is fixed: the test expects action
            // 0, backed by a and b, to be chosen over c's action 1. State "00" does not match d,
            // whose second bit is 1.
            SeededZCS zcs = new SeededZCS(10, 2, 1) { GAFiringRate = 0, ActSelection = ActionSelection.e_Greedy, ExplorProbability = 0 };
            ZCSClassifier a = zcs.Add("00", "0", 20);
            ZCSClassifier b = zcs.Add("#0", "0", 20);
            ZCSClassifier c = zcs.Add("00", "1", 20);
            ZCSClassifier d = zcs.Add("01", "0", 20);

            zcs.DetermineAction(Environments.Bits("00"));
            zcs.ReceiveReward(100);
            // Each member of the action set pays a bid of 4 and takes half the reward's 20.
            Assert.Equal(26, a.Strength, 6);
            Assert.Equal(26, b.Strength, 6);
            // c matched but advocated the other action, so it only pays a tax: 20 becomes 18.
            Assert.Equal(18, c.Strength, 6);

            zcs.DetermineAction(Environments.Bits("01"));
            // State "01" matches neither a nor b, so they change only through d's bid: 26 + 4 *
            // 0.71 / 2 = 27.42, and d keeps 20 - 4 = 16 with no reward.
            zcs.ReceiveReward(0);
            // d's bid of 4, discounted by 0.71, is shared by a and b.
            Assert.Equal(16, d.Strength, 6);
            Assert.Equal(27.42, a.Strength, 6);
            Assert.Equal(27.42, b.Strength, 6);
        }
    }
}
