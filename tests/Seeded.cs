/*
 * Lets tests build rules from strings and place them straight into a system's population.
 * SeededXCS and SeededZCS insert through the inherited population field and return the rule they
 * made, and Rules turns '1', '0' and '#' strings into conditions, actions and classifiers.
 */
namespace ClassifierSystems.Tests
{
    using ClassifierSystems;

    /// <summary>
    /// Systems whose population a test fills with known rules, so that one step has a result
    /// that can be worked out by hand.
    /// </summary>
    internal class SeededXCS : XCSClassifierSystem
    {
        public SeededXCS(int populationLimit, int conditionSize, int actionSize)
            : base(populationLimit, conditionSize, actionSize) { }

        public XCSClassifier Add(string condition, string action, double payoff, double error, double fitness)
        {
            XCSClassifier rule = Rules.Xcs(condition, action, payoff, error, fitness);
            // Insert merges a rule equal to one already held, so then the returned object is not
            // the one in the population and its numbers go unused.
            population.Insert(rule);
            return rule;
        }
    }

    internal class SeededZCS : ZCSClassifierSystem
    {
        public SeededZCS(int populationLimit, int conditionSize, int actionSize)
            : base(populationLimit, conditionSize, actionSize) { }

        public ZCSClassifier Add(string condition, string action, double strength)
        {
            ZCSClassifier rule = Rules.Zcs(condition, action, strength);
            population.Insert(rule);
            return rule;
        }
    }

    internal static class Rules
    {
        /// <summary>
        /// A condition written as in its ToString: '1', '0' or '#' a position.
        /// </summary>
        public static Condition Cond(string s)
        {
            // The first bit array holds the fixed values with '#' read as 0, the second marks
            // wildcards: "1#0" gives 100 and 010.
            return new Condition(Environments.Bits(s.Replace('#', '0')), Environments.Bits(s.Replace('1', '0').Replace('#', '1')));
        }

        public static Action Act(string s)
        {
            return new Action(Environments.Bits(s));
        }

        public static XCSClassifier Xcs(string condition, string action, double payoff, double error, double fitness)
        {
            return new XCSClassifier(Cond(condition), Act(action), payoff, error, fitness);
        }

        public static ZCSClassifier Zcs(string condition, string action, double strength)
        {
            return new ZCSClassifier(Cond(condition), Act(action), strength);
        }
    }
}
