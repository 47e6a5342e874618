/*
 * Checks the text views and counters that an XCS and a ZCS expose after one step on a hand-seeded
 * population, and that both refuse bad sizes. Each system is seeded with known rules and given a
 * chosen two-bit state, so the match set, action set, prediction array and logs can be written out
 * in full. Rules print as "condition : action -> payoff ; error ; fitness / numerosity" in the XCS
 * and "condition : action -> strength / numerosity" in the ZCS.
 */
using System;
using Xunit;

namespace ClassifierSystems.Tests
{
    using ClassifierSystems;

    public class InspectionTests
    {
        /// <summary>
        /// Each search starts where the previous part was found, so the parts must appear in the
        /// given order; the next part may begin at that same index.
        /// </summary>
        private static void AssertInOrder(string text, params string[] parts)
        {
            int at = 0;
            foreach (string part in parts)
            {
                at = text.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(at >= 0, "missing or out of order: " + part);
            }
        }

        [Fact]
        public void XcsShowsItsSetsLogsAndCounts()
        {
            // The first rule is added once and "1#" three times, so the population holds four
            // copies in two distinct rules: PopulationSize counts copies and PopulationCount
            // counts rules.
            SeededXCS xcs = new SeededXCS(10, 2, 1) { Work = CFSWork.Exploits };
            xcs.Add("0#", "1", 500, 1, 0.5);
            for (int i = 0; i < 3; i++)
                xcs.Add("1#", "0", 200, 1, 0.5);
            Assert.Equal(0, xcs.SystemTime);
            Assert.Equal(4, xcs.PopulationSize);
            Assert.Equal(2, xcs.PopulationCount);

            // State "01" has first bit 0, so only "0#" matches it, and the match set, action set
            // and prediction array each hold just that rule or its action.
            xcs.DetermineAction(Environments.Bits("01"));
            xcs.ReceiveReward(0);
            Assert.Equal(1, xcs.SystemTime);
            Assert.Equal("01", xcs.LogLastState);
            Assert.Equal("0# : 1 -> 500 ; 1 ; 0.5 / 1" + Environment.NewLine, xcs.MatchSetToString());
            Assert.Equal(xcs.MatchSetToString(), xcs.LogLastMS);
            Assert.Equal(xcs.MatchSetToString(), xcs.ActionSetToString());
            Assert.Equal(xcs.ActionSetToString(), xcs.LogLastAS);
            Assert.Equal("1 : 500" + Environment.NewLine, xcs.LogLastPA);
            Assert.Equal(xcs.PredArrayToString(), xcs.LogLastPA);
            // There is no previous action set on the first step, so nothing is logged for it.
            Assert.Equal("", xcs.LogLastPAS);
            AssertInOrder(xcs.PopulationToString(), "0# : 1 -> 500", "1# : 0 -> 200 ; 1 ; 0.5 / 3");
            AssertInOrder(xcs.ToString(), "Rule Set", "1# : 0", "Match Set", "0# : 1", "Prediction Array", "1 : 500",
                "Action Set", "0# : 1", "Previous Action Set");

            // State "00" again matches only "0#", so the new action set holds the same rule as the
            // previous one and the two views print alike.
            xcs.DetermineAction(Environments.Bits("00"));
            Assert.Equal(xcs.ActionSetToString(), xcs.PrevActSetToString());
            xcs.Reset();
            // Reset after an unrewarded step is expected to bring SystemTime to 3 and to empty the
            // match, action and previous action sets.
            Assert.Equal(3, xcs.SystemTime);
            Assert.Equal("", xcs.ActionSetToString() + xcs.MatchSetToString() + xcs.PrevActSetToString());
        }

        [Fact]
        public void ZcsShowsItsSetsLogsAndCounts()
        {
            // A GA firing rate of 0 keeps the GA from running, so the population stays at the two
            // seeded rules and the GA log stays empty.
            SeededZCS zcs = new SeededZCS(10, 2, 1) { GAFiringRate = 0 };
            zcs.Add("0#", "1", 500);
            zcs.Add("1#", "0", 200);

            // State "10" matches only "1#", whose strength drops from 200 to 160 after a reward of
            // 0, while "0#" lies outside the match set and keeps 500.
            zcs.DetermineAction(Environments.Bits("10"));
            zcs.ReceiveReward(0);
            Assert.Equal(1, zcs.SystemTime);
            Assert.Equal("10", zcs.LogLastState);
            Assert.Equal("1# : 0 -> 160 / 1" + Environment.NewLine, zcs.LogLastMS);
            Assert.Equal(zcs.MatchSetToString(), zcs.LogLastMS);
            Assert.Equal(zcs.ActionSetToString(), zcs.LogLastAS);
            Assert.Equal("", zcs.LogLastPAS);
            Assert.Equal("", zcs.LogLastGAInvocation);
            AssertInOrder(zcs.ToString(), "Rule Set", "0# : 1 -> 500 / 1", "1# : 0 -> 160 / 1", "Match Set", "1# : 0",
                "Action Set", "1# : 0", "Previous Action Set");

            // Unlike the XCS case above, this Reset follows a rewarded step and SystemTime stays
            // at 1.
            zcs.Reset();
            Assert.Equal(1, zcs.SystemTime);
            Assert.Equal("", zcs.MatchSetToString() + zcs.ActionSetToString() + zcs.PrevActSetToString());
        }

        [Fact]
        public void SystemsRefuseBadSizes()
        {
            // A population limit of 0 and an action size of 0 are refused, and a state must be
            // exactly as long as the condition: three bits and one bit both throw for a size of 2.
            Assert.Throws<ArgumentOutOfRangeException>(() => new XCSClassifierSystem(0, 2, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => new ZCSClassifierSystem(10, 2, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => new XCSClassifierSystem(10, 2, 1).DetermineAction(Environments.Bits("000")));
            Assert.Throws<ArgumentOutOfRangeException>(() => new ZCSClassifierSystem(10, 2, 1).DetermineAction(Environments.Bits("0")));
        }
    }
}
