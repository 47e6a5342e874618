/*
 * Tests how the settings of the XCS and ZCS classifier systems change their behaviour: work mode,
 * action selection, GA selection and elimination, covering factor, gradient descent, subsumption,
 * deletion vote, secondary cover and setter range checks. Each test builds its own system, either
 * with hand-added rules or by training a fresh one, so no test depends on another. Results are
 * observed only through DetermineAction, population counts, the GA log and the string dumps.
 */
using System;
using System.Collections;
using Xunit;

namespace ClassifierSystems.Tests
{
    using ClassifierSystems;

    public class SettingsTests
    {
        /// <summary>
        /// Counts how many of the given decisions on input "00" picked an action whose first bit is
        /// set. With one-bit actions, this is how often action "1" won, from 0 to calls.
        /// </summary>
        private static int Ones(IClassifierSystem system, int calls)
        {
            int ones = 0;
            for (int i = 0; i < calls; i++)
                if (system.DetermineAction(Environments.Bits("00"))[0]) ones++;
            return ones;
        }

        [Fact]
        public void WorkAndActSelectionChooseTheXcsAction()
        {
            SeededXCS xcs = new SeededXCS(10, 2, 1);
            // Both rules match any two-bit input. The third argument is the payoff prediction (600
            // against 400) and the last is fitness, as the gradient test below shows.
            xcs.Add("##", "0", 600, 0, 1);
            xcs.Add("##", "1", 400, 0, 1);

            // Exploits must take the higher prediction every time, so action "1" never appears.
            xcs.Work = CFSWork.Exploits;
            Assert.Equal(0, Ones(xcs, 200));
            xcs.Work = CFSWork.Normal;
            xcs.ExplorProbability = 0;
            Assert.Equal(0, Ones(xcs, 200));
            // Roulette draws in proportion, so in 200 draws both actions are expected; the range
            // 1..199 only checks that neither action took all of them.
            xcs.ActSelection = ActionSelection.Roullete;
            Assert.InRange(Ones(xcs, 200), 1, 199);
            xcs.Work = CFSWork.Explores;
            Assert.InRange(Ones(xcs, 200), 1, 199);
        }

        [Fact]
        public void WorkAndActSelectionChooseTheZcsAction()
        {
            SeededZCS zcs = new SeededZCS(10, 2, 1);
            zcs.Add("##", "0", 600);
            zcs.Add("##", "1", 400);

            // With zero exploration, e-greedy must always pick action "0".
            zcs.ActSelection = ActionSelection.e_Greedy;
            zcs.ExplorProbability = 0;
            Assert.Equal(0, Ones(zcs, 200));
            // Unlike the XCS test, Exploits here is expected to produce both actions even with
            // exploration at zero.
            zcs.Work = CFSWork.Exploits;
            Assert.InRange(Ones(zcs, 200), 1, 199);
            zcs.Work = CFSWork.Normal;
            zcs.ActSelection = ActionSelection.Roullete;
            Assert.InRange(Ones(zcs, 200), 1, 199);
        }

        [Fact]
        public void ExploitsRunsNoGaAndZcsExploitsCoversNoWeakMatch()
        {
            XCSClassifierSystem xcs = new XCSClassifierSystem(100, 6, 1) { Work = CFSWork.Exploits };
            ZCSClassifierSystem zcs = new ZCSClassifierSystem(100, 6, 1) { Work = CFSWork.Exploits };
            Example.Program.Train(xcs, w => { }, 2000);
            Example.Program.Train(zcs, w => { }, 2000);
            // An empty GA log means the GA never ran during the 2000 training steps in Exploits
            // mode.
            Assert.Equal("", xcs.LogLastGAInvocation);
            Assert.Equal("", zcs.LogLastGAInvocation);

            xcs.Work = zcs.Work = CFSWork.Explores;
            Example.Program.Train(xcs, w => { }, 2000);
            Example.Program.Train(zcs, w => { }, 2000);
            Assert.NotEqual("", xcs.LogLastGAInvocation);
            Assert.NotEqual("", zcs.LogLastGAInvocation);

            SeededZCS weak = new SeededZCS(10, 2, 1) { Work = CFSWork.Exploits };
            // One rule with strength 1 matches "00". In Exploits it must stay the only rule, while
            // Normal mode treats this match set as weak and covers, so the population grows.
            weak.Add("##", "0", 1);
            weak.DetermineAction(Environments.Bits("00"));
            Assert.Equal(1, weak.PopulationSize);
            weak.Work = CFSWork.Normal;
            weak.DetermineAction(Environments.Bits("00"));
            Assert.True(weak.PopulationSize > 1);
        }

        [Fact]
        public void EverySelectionAndEliminationRunsTheGaWithinTheLimit()
        {
            foreach (Selection selection in Enum.GetValues(typeof(Selection)))
                foreach (Elimination elimination in Enum.GetValues(typeof(Elimination)))
                {
                    XCSClassifierSystem xcs = new XCSClassifierSystem(50, 6, 1) { Selection = selection, Elimination = elimination };
                    // GAFiringRate 0.9 is set on ZCS so its GA fires within 1500 steps.
                    ZCSClassifierSystem zcs = new ZCSClassifierSystem(50, 6, 1) { Selection = selection, Elimination = elimination, GAFiringRate = 0.9 };
                    Example.Program.Train(xcs, w => { }, 1500);
                    Example.Program.Train(zcs, w => { }, 1500);
                    Assert.NotEqual("", xcs.LogLastGAInvocation);
                    Assert.NotEqual("", zcs.LogLastGAInvocation);
                    // With a population limit of 50, deletion must keep the size between 40 and 50
                    // for every selection and elimination pair.
                    Assert.InRange(xcs.PopulationSize, 40, 50);
                    Assert.InRange(zcs.PopulationSize, 40, 50);
                }
        }

        [Fact]
        public void CoveringFactorCoversThatManyDistinctActionsOutsideExploits()
        {
            // Repeated because both the state and the covered rules are random.
            for (int i = 0; i < 20; i++)
            {
                XCSClassifierSystem xcs = new XCSClassifierSystem(100, 4, 2) { CoveringFactor = 4 };
                xcs.DetermineAction(Environments.RandomState(4));
                string[] lines = xcs.PredArrayToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
                // On an empty population, covering with factor 4 and two-bit actions gives one
                // prediction line per action. The first two characters of each line name the
                // action, and all four must differ.
                Assert.Equal(4, lines.Length);
                Assert.Equal(4, new System.Collections.Generic.HashSet<string>(Array.ConvertAll(lines, l => l.Substring(0, 2))).Count);
            }

            XCSClassifierSystem exploiting = new XCSClassifierSystem(100, 4, 2) { CoveringFactor = 4, Work = CFSWork.Exploits };
            exploiting.DetermineAction(Environments.RandomState(4));
            // In Exploits mode, the covering factor is not applied and only one action is covered.
            Assert.Single(exploiting.PredArrayToString().Split('\n', StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void GradientDescentWeighsThePayoffUpdateByFitness()
        {
            foreach (bool gradient in new[] { true, false })
            {
                SeededXCS xcs = new SeededXCS(10, 2, 1) { Work = CFSWork.Exploits, GradientDescent = gradient };
                XCSClassifier a = xcs.Add("00", "0", 10, 10, 0.3);
                XCSClassifier b = xcs.Add("0#", "0", 10, 10, 0.1);
                xcs.DetermineAction(Environments.Bits("00"));
                xcs.ReceiveReward(1000);
                xcs.Reset();

                // The reward is credited when the episode ends: 10 + 990 * 0.3 / 0.4 with gradient descent.
                Assert.Equal(gradient ? 752.5 : 1000, a.Payoff, 6);
                // For b the weight is 0.1 / 0.4 = 0.25, so 10 + 990 * 0.25 = 257.5. Without
                // gradient descent, both rules move straight to 1000.
                Assert.Equal(gradient ? 257.5 : 1000, b.Payoff, 6);
                // The error is |1000 - 10| = 990 in both modes.
                Assert.Equal(990, a.Error, 6);
            }
        }

        [Fact]
        public void ActSetSubsumptionAbsorbsMoreSpecificRules()
        {
            foreach (bool subsume in new[] { true, false })
            {
                SeededXCS xcs = new SeededXCS(10, 2, 1) { Work = CFSWork.Exploits, ActSetSubsumtion = subsume };
                XCSClassifier general = xcs.Add("0#", "0", 1000, 0, 0.5);
                // Gives the general rule experience, as XCS subsumption requires of the subsumer.
                general.Experience = 30;
                xcs.Add("00", "0", 1000, 0, 0.5);
                xcs.DetermineAction(Environments.Bits("00"));
                xcs.ReceiveReward(1000);
                xcs.Reset();

                // PopulationCount counts distinct rules and PopulationSize sums numerosity.
                // Subsumption folds "00" into "0#", giving 1 rule of numerosity 2 instead of 2
                // rules of 1.
                Assert.Equal(subsume ? 1 : 2, xcs.PopulationCount);
                Assert.Equal(2, xcs.PopulationSize);
                Assert.Equal(subsume ? 2 : 1, general.Numerosity);
            }
        }

        [Fact]
        public void DeletionVoteChoosesWhatCoveringDeletes()
        {
            foreach (bool vote in new[] { true, false })
            {
                // The population limit of 2 is already full, and neither rule matches "00".
                // Covering therefore adds a rule and forces one deletion.
                SeededXCS xcs = new SeededXCS(2, 2, 1) { DeletionVote = vote };
                // With votes the large action set size marks "11"; without, the low fitness marks "10".
                xcs.Add("11", "0", 10, 10, 1).ActSetSize = 1e9;
                xcs.Add("10", "0", 10, 10, 1e-9);
                xcs.DetermineAction(Environments.Bits("00"));

                // Each rule appears in the dump as "condition : action"; the survivor's text shows
                // which rule was deleted.
                string population = xcs.PopulationToString();
                Assert.Equal(vote, population.Contains("10 : 0"));
                Assert.Equal(!vote, population.Contains("11 : 0"));
                Assert.Equal(2, xcs.PopulationSize);
            }
        }

        [Fact]
        public void ZcsSecondaryCoverAddsRulesToAStrongMatchSet()
        {
            foreach (bool secondary in new[] { true, false })
            {
                ZCSClassifierSystem zcs = new ZCSClassifierSystem(10, 2, 1) { SecondaryCover = secondary, ExplorProbability = 0.9 };
                for (int i = 0; i < 10; i++)
                    zcs.DetermineAction(Environments.Bits("01"));
                // Ten decisions on "01" with high exploration grow the population only when
                // secondary cover is on. Otherwise it stays at the single covered rule.
                Assert.Equal(secondary, zcs.PopulationSize > 1);
            }
        }

        [Fact]
        public void SettersKeepTheOldValueWhenGivenOneOutOfRange()
        {
            // Every value here is out of range, so each setter keeps its constructor default. The
            // assertions below list those defaults.
            XCSClassifierSystem xcs = new XCSClassifierSystem(10, 2, 1)
            {
                CoveringFactor = 3, LearningRate = 1, TournamentProportion = 0, Delta = 1, Epsilon0 = 0, WldCrdProbability = 1
            };
            Assert.Equal(1, xcs.CoveringFactor);
            Assert.Equal(0.2, xcs.LearningRate);
            Assert.Equal(0.4, xcs.TournamentProportion);
            Assert.Equal(0.1, xcs.Delta);
            Assert.Equal(10, xcs.Epsilon0);
            Assert.Equal(1.0 / 3, xcs.WldCrdProbability, 10);

            ZCSClassifierSystem zcs = new ZCSClassifierSystem(10, 2, 1) { Tax = 1, InitialStrength = 0, ExplorProbability = -0.1 };
            Assert.Equal(0.1, zcs.Tax);
            Assert.Equal(20, zcs.InitialStrength);
            Assert.Equal(0.0625, zcs.ExplorProbability);
        }
    }
}
