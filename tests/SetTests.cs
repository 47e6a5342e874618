/*
 * Checks the rule sets that hold XCS and ZCS classifiers: merging equal rules, numerosity-weighted
 * averaging, selection, deletion and elimination, and the counters kept alongside. Count is the
 * number of copies, CountMacro the number of distinct rules and ActionCount the number of distinct
 * actions. Rules of the wrong kind are refused by both Insert and Include.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace ClassifierSystems.Tests
{
    using ClassifierSystems;

    public class SetTests
    {
        [Fact]
        public void XcsSetMergesEqualRulesAndIncludeAveragesByNumerosity()
        {
            XCSClassifierSet set = new XCSClassifierSet();
            XCSClassifier stored = Rules.Xcs("1#", "0", 10, 4, 0.2);
            set.Insert(stored);
            // Inserting equal rules raises the stored rule's numerosity and discards the
            // newcomers' values, so its payoff stays 10.
            set.Insert(Rules.Xcs("1#", "0", 99, 99, 0.9));
            set.Insert(Rules.Xcs("1#", "0", 99, 99, 0.9));
            Assert.Equal(3, set.Count);
            Assert.Equal(1, set.CountMacro);
            Assert.Equal(10, stored.Payoff);

            XCSClassifier incoming = Rules.Xcs("1#", "0", 20, 8, 0.6);
            incoming.TimeStamp = 7;
            // Include also merges, but folds the newcomer's values in weighted by numerosity: the
            // time stamp is (0 * 3 + 7) / 4 = 1.75.
            set.Include(incoming);
            Assert.Equal(4, set.Count);
            Assert.Equal(4, stored.Numerosity);
            // (10 * 3 + 20 * 1) / 4, and likewise for the others; the time stamp rounds down.
            Assert.Equal(12.5, stored.Payoff, 6);
            Assert.Equal(5, stored.Error, 6);
            Assert.Equal(0.3, stored.Fitness, 6);
            Assert.Equal(1, stored.TimeStamp);

            // A second distinct rule with another action brings both counters to 2.
            set.Include(Rules.Xcs("0#", "1", 1, 1, 1));
            Assert.Equal(2, set.CountMacro);
            Assert.Equal(2, set.ActionCount);
            Assert.Throws<ArgumentException>(() => set.Include(Rules.Zcs("0#", "1", 1)));
            Assert.Throws<ArgumentException>(() => set.Insert(Rules.Zcs("0#", "1", 1)));
        }

        [Fact]
        public void ZcsSetIncludeAveragesStrengthByNumerosity()
        {
            ZCSClassifierSet set = new ZCSClassifierSet();
            ZCSClassifier stored = Rules.Zcs("1#", "0", 10);
            for (int i = 0; i < 3; i++)
                set.Include(i == 0 ? stored : Rules.Zcs("1#", "0", 10));
            set.Include(Rules.Zcs("1#", "0", 20));
            Assert.Equal(12.5, stored.Strength, 6);
            Assert.Equal(4, set.Count);
            Assert.Equal(50, set.TotalStrength(), 6);
            Assert.Equal(12.5, set.AvgStrength(), 6);
            Assert.Equal(0, new ZCSClassifierSet().AvgStrength());
            Assert.Throws<ArgumentException>(() => set.Include(Rules.Xcs("0#", "1", 1, 1, 1)));
        }

        [Fact]
        public void SelectionsFavourTheFittest()
        {
            XCSClassifierSet xcs = new XCSClassifierSet();
            ZCSClassifierSet zcs = new ZCSClassifierSet();
            foreach (string cond in new[] { "00", "01", "10" })
            {
                // Fitness or strength of 1 against 1e-9 makes a roulette pick of the other two
                // rules in 100 draws vanishingly unlikely.
                xcs.Insert(Rules.Xcs(cond, "0", 1, 1, cond == "01" ? 1 : 1e-9));
                zcs.Insert(Rules.Zcs(cond, "0", cond == "01" ? 1 : 1e-9));
            }

            foreach (ClassifierSet set in new ClassifierSet[] { xcs, zcs })
            {
                Assert.Equal("01 : 0", set.GetFittest().ToString().Substring(0, 6));
                Assert.Same(set.GetFittest(), set.SelectGreedy(0));
                // An argument of 1 is expected to return the fittest and 0 is refused;
                // SelectGreedy refuses 1 as the prediction array does.
                Assert.Same(set.GetFittest(), set.Select(1));
                HashSet<Classifier> wheel = new HashSet<Classifier>(), random = new HashSet<Classifier>();
                for (int i = 0; i < 100; i++)
                {
                    wheel.Add(set.Select());
                    random.Add(set.SelectRandom());
                }
                Assert.Equal(new[] { set.GetFittest() }, wheel);
                // Uniform choice is expected to reach all three rules in 100 draws.
                Assert.Equal(3, random.Count);
                Assert.Throws<ArgumentOutOfRangeException>(() => set.Select(0));
                Assert.Throws<ArgumentOutOfRangeException>(() => set.SelectGreedy(1));
            }
            Assert.Null(new XCSClassifierSet().GetFittest());
            Assert.Null(new ZCSClassifierSet().SelectGreedy(0.5));
        }

        [Fact]
        public void EliminationTakesTheWeakestCopyAndDeleteWaitsForTheBound()
        {
            foreach (bool tournament in new[] { true, false })
            {
                // The limit of 3 is reached once "01" is inserted twice, giving three copies in
                // two rules.
                XCSClassifierSet xcs = new XCSClassifierSet(3) { DelVote = false };
                ZCSClassifierSet zcs = new ZCSClassifierSet(3);
                xcs.Insert(Rules.Xcs("00", "0", 1, 1, 1));
                zcs.Insert(Rules.Zcs("00", "0", 1));
                for (int i = 0; i < 2; i++)
                {
                    xcs.Insert(Rules.Xcs("01", "0", 1, 1, 1e-9));
                    zcs.Insert(Rules.Zcs("01", "0", 1e-9));
                }

                foreach (ClassifierSet set in new ClassifierSet[] { xcs, zcs })
                {
                    // Both kinds of delete take one copy of the weakest rule, "01", leaving it
                    // with one copy; at two copies the bound is no longer reached and nothing more
                    // is deleted.
                    Classifier deleted = tournament ? set.Delete(1) : set.Delete();
                    Assert.Equal("01 : 0", deleted.ToString().Substring(0, 6));
                    Assert.Equal(2, set.Count);
                    Assert.Equal(2, set.CountMacro);
                    Assert.Null(tournament ? set.Delete(1) : set.Delete());
                    // Elimination removes a copy regardless of the bound; here it removes the last
                    // copy of "01", and a fraction above 1 is refused.
                    Assert.Equal("01 : 0", (tournament ? set.Eliminate(1) : set.Eliminate()).ToString().Substring(0, 6));
                    Assert.Equal(1, set.Count);
                    Assert.Equal(1, set.CountMacro);
                    Assert.Throws<ArgumentOutOfRangeException>(() => set.Eliminate(1.5));
                }
            }
            // An empty set gives nothing to eliminate.
            Assert.Null(new XCSClassifierSet().Eliminate());
        }

        [Fact]
        public void DeletionVoteWeighsActionSetSizeAndPenalisesUnfitExperiencedRules()
        {
            XCSClassifierSet set = new XCSClassifierSet();
            XCSClassifier crowded = Rules.Xcs("00", "0", 1, 1, 1);
            // A huge recorded action-set size is expected to outweigh everything else in the
            // deletion vote, so this rule goes first.
            crowded.ActSetSize = 1e9;
            set.Insert(crowded);
            set.Insert(Rules.Xcs("01", "0", 1, 1, 1));
            Assert.Same(crowded, set.Eliminate());

            // Fifty fit copies dwarf a single unfit rule, so it is chosen only if its vote is
            // raised. Each eliminated unfit rule is removed whole, so the next call inserts a
            // fresh one.
            for (int i = 0; i < 50; i++)
                set.Insert(Rules.Xcs("11", "0", 1, 1, 1));
            XCSClassifier Unfit(int experience)
            {
                XCSClassifier unfit = Rules.Xcs("10", "0", 1, 1, 1e-12);
                unfit.Experience = experience;
                set.Insert(unfit);
                return unfit;
            }
            Assert.Same(Unfit(21), set.Eliminate());
            Assert.Same(Unfit(21), set.Eliminate(1));
            // At the threshold of 20 the vote is not raised, and the tie goes to the first rule.
            Assert.NotSame(Unfit(20), set.Eliminate(1));
        }

        [Fact]
        public void RemoveContainsClearAndEnumeration()
        {
            XCSClassifierSet set = new XCSClassifierSet();
            XCSClassifier rule = Rules.Xcs("1#", "0", 1, 1, 1);
            set.Insert(rule);
            set.Insert(Rules.Xcs("1#", "0", 1, 1, 1));
            set.Insert(Rules.Xcs("0#", "1", 1, 1, 1));

            List<object> seen = new List<object>();
            // Enumeration yields each distinct rule once, in insertion order.
            foreach (object o in set)
                seen.Add(o);
            Assert.Equal(2, seen.Count);
            Assert.Same(rule, seen[0]);

            Assert.True(set.Contains(Rules.Xcs("1#", "0", 5, 5, 5)));
            // Removing by an equal rule takes one copy; removing a rule with a single copy drops
            // it.
            set.Remove(Rules.Xcs("1#", "0", 5, 5, 5));
            Assert.Equal(1, rule.Numerosity);
            Assert.Equal(2, set.Count);
            set.Remove(rule);
            Assert.False(set.Contains(rule));
            Assert.Equal(1, set.Count);

            set.Insert(rule);
            // Setting Numerosity directly does not update Count until RefreshCounter: 5 + 1 = 6.
            // RemoveMacro then drops all copies of the rule.
            rule.Numerosity = 5;
            set.RefreshCounter();
            Assert.Equal(6, set.Count);
            set.RemoveMacro(rule);
            Assert.Equal(1, set.Count);
            Assert.Equal(1, set.CountMacro);

            // Clear resets all three counters and empties the text form.
            set.Clear();
            Assert.Equal(0, set.Count + set.CountMacro + set.ActionCount);
            Assert.Equal("", set.ToString());
        }
    }
}
