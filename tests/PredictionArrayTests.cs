/*
 * Checks how a prediction array turns included XCS rules into one prediction per action and how it
 * picks actions from them. Arrays are built by including rules one by one, and the tests cover the
 * weighted mean, the best action, greedy, roulette and uniform choice, and the empty array.
 */
using System;
using Xunit;

namespace ClassifierSystems.Tests
{
    using ClassifierSystems;

    public class PredictionArrayTests
    {
        /// <summary>
        /// Includes the rules in the given order, so the order of entries follows first appearance
        /// of each action.
        /// </summary>
        private static PredictionArray Array(params XCSClassifier[] rules)
        {
            PredictionArray array = new PredictionArray();
            foreach (XCSClassifier rule in rules)
                array.Include(rule);
            return array;
        }

        [Fact]
        public void IncludeKeepsTheFitnessAndNumerosityWeightedMeanOfEachAction()
        {
            XCSClassifier heavy = Rules.Xcs("1#", "1", 400, 0, 0.5);
            heavy.Numerosity = 2;
            PredictionArray array = Array(Rules.Xcs("11", "1", 100, 0, 1), heavy, Rules.Xcs("0#", "0", 300, 0, 1));

            // (100 * 1 * 1 + 400 * 0.5 * 2) / (1 + 1) = 250
            Assert.Equal("1 : 250" + Environment.NewLine + "0 : 300" + Environment.NewLine, array.ToString());
            // Action 0's mean of 300 beats action 1's 250, so it is both the maximum and the
            // greedy choice with no exploration.
            Assert.Equal(300, array.MaxPayoff());
            Assert.Equal(Rules.Act("0"), array.BestAction());
            Assert.Equal(Rules.Act("0"), array.SelectGreedy(0));
        }

        [Fact]
        public void BestActionAnswersWhenEveryPredictionIsZero()
        {
            // Every prediction is 0, and the first included action is still returned rather than
            // none.
            PredictionArray array = Array(Rules.Xcs("##", "1", 0, 0, 1), Rules.Xcs("##", "0", 0, 0, 1));
            Assert.Equal(Rules.Act("1"), array.BestAction());
            Assert.Equal(0, array.MaxPayoff());

            // With an initial prediction of 0, newly made rules predict nothing, yet each exploit
            // step must still return an action of one bit.
            XCSClassifierSystem xcs = new XCSClassifierSystem(400, 6, 1) { InitialPayof = 0, Work = CFSWork.Exploits };
            for (int i = 0; i < 20; i++)
            {
                Assert.Single(xcs.DetermineAction(Environments.RandomState(6)));
                xcs.ReceiveReward(0);
                xcs.Reset();
            }
        }

        [Fact]
        public void SelectionsDrawOnlyFromTheEntries()
        {
            // An empty array yields no action and a maximum of 0; an exploration probability of 1
            // is refused even when empty.
            PredictionArray empty = new PredictionArray();
            Assert.Null(empty.Select());
            Assert.Null(empty.SelectGreedy(0.5));
            Assert.Equal(0, empty.MaxPayoff());
            Assert.Throws<ArgumentOutOfRangeException>(() => empty.SelectGreedy(1));

            PredictionArray array = Array(Rules.Xcs("##", "1", 500, 0, 1), Rules.Xcs("##", "0", 0, 0, 1));
            int randomOnes = 0;
            for (int i = 0; i < 200; i++)
            {
                // The roulette never lands on a prediction of 0 behind a positive one.
                Assert.Equal(Rules.Act("1"), array.Select());
                // Uniform choice ignores predictions, so across 200 draws each action is expected
                // at least once.
                if (array.SelectRandom().Equals(Rules.Act("1"))) randomOnes++;
            }
            Assert.InRange(randomOnes, 1, 199);

            array.Clear();
            Assert.Equal("", array.ToString());
        }
    }
}
