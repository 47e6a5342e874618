/*
 * Checks the rule parts and whole classifiers that the systems build and breed: matching, equality
 * and hashing, generality, mutation, crossover and swapping, and cloning. Rules are written as
 * strings through Rules, and crossover results are checked with CrossedAt because the crossover
 * point is random. XCS and ZCS classifiers differ in how crossover treats the action and the
 * numbers, and in what a clone keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ClassifierSystems.Tests
{
    using ClassifierSystems;

    public class RuleTests
    {
        /// <summary>
        /// True when, for some crossover point in 1..length-1, first is the head of a with the
        /// tail of b.
        /// </summary>
        private static bool CrossedAt(string first, string a, string b)
        {
            // A length of 1 leaves no crossover point, so the result is then false.
            return Enumerable.Range(1, a.Length - 1).Any(cp => first == a.Substring(0, cp) + b.Substring(cp));
        }

        [Fact]
        public void ConditionMatchesEqualsAndGeneralises()
        {
            Condition cond = Rules.Cond("1#0");
            Assert.Equal("1#0", cond.ToString());
            Assert.True(cond.Match(Environments.Bits("100")));
            Assert.True(cond.Match(Environments.Bits("110")));
            Assert.False(cond.Match(Environments.Bits("101")));
            // A state of another length does not match rather than throwing.
            Assert.False(cond.Match(Environments.Bits("10")));
            Assert.Equal(1, cond.WildCardCount);

            // Bits under a wildcard are ignored; the masks must agree.
            Assert.Equal(cond, new Condition(Environments.Bits("110"), Environments.Bits("010")));
            // "1##" differs only in the mask, which is enough to be unequal.
            Assert.NotEqual(cond, Rules.Cond("1##"));
            // Equal conditions hash alike, so hashed collections find a clone or an equal condition.
            Assert.Equal(cond.GetHashCode(), new Condition(Environments.Bits("110"), Environments.Bits("010")).GetHashCode());
            Assert.Contains((Condition)cond.Clone(), new HashSet<Condition> { cond });

            // Generality is strict: an equal condition is not more general, nor is one whose fixed
            // bits disagree, and conditions of other lengths or null throw.
            Assert.True(Rules.Cond("1##").MoreGeneral(cond));
            Assert.False(cond.MoreGeneral(Rules.Cond("1##")));
            Assert.False(cond.MoreGeneral(Rules.Cond("1#0")));
            Assert.False(Rules.Cond("0##").MoreGeneral(cond));
            Assert.Throws<ArgumentException>(() => cond.MoreGeneral(Rules.Cond("1#")));
            Assert.Throws<ArgumentNullException>(() => cond.MoreGeneral(null));
        }

        [Fact]
        public void ConditionMutatesAndRecombines()
        {
            Condition cond = Rules.Cond("10#");
            // The argument is a per-position probability; 0 changes nothing and 1 is refused, so
            // it must lie below 1.
            cond.Mutate(0);
            Assert.Equal("10#", cond.ToString());
            // A fixed bit is flipped or made a wildcard, and a wildcard is fixed.
            cond.Mutate(0.9999999999);
            Assert.True(cond.ToString()[0] != '1' && cond.ToString()[1] != '0' && cond.ToString()[2] != '#');
            Assert.Throws<ArgumentOutOfRangeException>(() => cond.Mutate(1));

            // The + operator returns a crossed child and leaves its operands alone, while
            // Recombine crosses both in place.
            Condition a = Rules.Cond("11##"), b = Rules.Cond("0000");
            Condition child = a + b;
            Assert.True(CrossedAt(child.ToString(), "11##", "0000"));
            Assert.Equal("11##", a.ToString());

            a.Recombine(b);
            Assert.True(CrossedAt(a.ToString(), "11##", "0000"));
            Assert.True(CrossedAt(b.ToString(), "0000", "11##"));
            // The index of a's first '0' equals the index of b's first bit that is not '0', so
            // both were cut at the same point.
            Assert.Equal(a.ToString().IndexOf('0'), b.ToString().IndexOfAny(new[] { '1', '#' }));

            // Swap exchanges whole contents, so a now holds what b held after the crossover.
            a.Swap(b);
            Assert.True(CrossedAt(a.ToString(), "0000", "11##"));
            Assert.Throws<ArgumentException>(() => a.Recombine(Rules.Cond("1")));
            Assert.Throws<ArgumentNullException>(() => a.Swap(null));
        }

        [Fact]
        public void ActionMutatesRecombinesAndSwaps()
        {
            Action act = Rules.Act("1100");
            Assert.Equal("1100", act.ToString());
            act.Mutate(0);
            Assert.Equal(Rules.Act("1100"), act);
            // Near-certain mutation flips every bit, turning "1100" into "0011", and the result
            // hashes like a fresh equal action.
            act.Mutate(0.9999999999);
            Assert.Equal("0011", act.ToString());
            Assert.Contains(Rules.Act("0011"), new HashSet<Action> { act });

            Action a = Rules.Act("1111"), b = Rules.Act("0000");
            Assert.True(CrossedAt((a + b).ToString(), "1111", "0000"));
            a.Recombine(b);
            Assert.True(CrossedAt(a.ToString(), "1111", "0000"));
            Assert.Equal(a.ToString().IndexOf('0'), b.ToString().IndexOf('1'));
            a.Swap(b);
            Assert.True(CrossedAt(b.ToString(), "1111", "0000"));
            // ToBitArray gives the same bits as the string form.
            Assert.Equal(b.ToBitArray().Cast<bool>(), Environments.Bits(b.ToString()).Cast<bool>());

            // Actions of different lengths are unequal, a size of 0 is refused, and crossover
            // needs equal lengths and a non-null operand.
            Assert.NotEqual(Rules.Act("11"), Rules.Act("110"));
            Assert.Throws<ArgumentOutOfRangeException>(() => new Action(0));
            Assert.Throws<ArgumentException>(() => a.Recombine(Rules.Act("1")));
            Assert.Throws<ArgumentNullException>(() => a + null);
        }

        [Fact]
        public void XcsClassifierRecombinesAveragingAndClonesWholly()
        {
            // Two-bit parts have only crossover point 1, so the child is "10 : 10" for certain;
            // payoff and error are the parents' means, 200 and 20, while fitness, with a mean of
            // 0.5, is expected at 0.05.
            XCSClassifier a = Rules.Xcs("11", "11", 100, 10, 0.4), b = Rules.Xcs("00", "00", 300, 30, 0.6);
            XCSClassifier child = a + b;
            Assert.Equal("11 : 11 -> 100 ; 10 ; 0.4 / 1", a.ToString());
            Assert.Matches(@"^10 : 10 -> 200 ; 20 ; 0.05\d* / 1$", child.ToString());

            a.Recombine(b);
            Assert.Equal("10 : 10 -> 200 ; 20 ; " + a.Fitness + " / 1", a.ToString());
            Assert.Equal("01 : 01 -> 200 ; 20 ; " + a.Fitness + " / 1", b.ToString());
            Assert.Equal(0.05, a.Fitness, 10);

            // The clone keeps numerosity and experience, is equal to the original in a hashed set,
            // and mutating it leaves the original's condition and action.
            a.Numerosity = 3;
            a.Experience = 9;
            XCSClassifier clone = (XCSClassifier)a.Clone();
            Assert.Equal(a.ToString(), clone.ToString());
            Assert.Equal(9, clone.Experience);
            Assert.Contains(clone, new HashSet<Classifier> { a });
            clone.Mutate(0.9999999999);
            Assert.Equal("10 : 10", a.ToString().Substring(0, 7));

            // The more general condition wins even though the actions differ. XCS and ZCS
            // classifiers cannot be mixed.
            Assert.True(Rules.Xcs("1#", "1", 1, 1, 1).MoreGeneral(Rules.Xcs("10", "0", 1, 1, 1)));
            Assert.Throws<ArgumentException>(() => a.Recombine(Rules.Zcs("11", "11", 1)));
            Assert.Throws<ArgumentException>(() => a.MoreGeneral(Rules.Zcs("11", "11", 1)));
        }

        [Fact]
        public void ZcsClassifierSwapsActionsWholeAndAveragesStrength()
        {
            // The condition is crossed at its only point while the child keeps a's action whole;
            // strength is the mean of 10 and 30.
            ZCSClassifier a = Rules.Zcs("11", "01", 10), b = Rules.Zcs("00", "10", 30);
            ZCSClassifier child = a + b;
            Assert.Equal("10 : 01 -> 20 / 1", child.ToString());

            a.Recombine(b);
            Assert.Equal("10 : 10 -> 20 / 1", a.ToString());
            Assert.Equal("01 : 01 -> 20 / 1", b.ToString());

            // Unlike the XCS clone, this clone prints a numerosity of 1 although the original
            // holds 4.
            a.Numerosity = 4;
            Assert.Equal("10 : 10 -> 20 / 1", ((ZCSClassifier)a.Clone()).ToString());
            Assert.Throws<ArgumentException>(() => a.Recombine(Rules.Xcs("11", "11", 1, 1, 1)));
        }
    }
}
