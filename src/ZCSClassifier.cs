/*
 * Zeroth-level classifier that adds a positive strength to the base rule and defines crossover,
 * offspring construction and copying on top of it. Condition and action are cloned or freshly
 * built on construction, so no two classifiers share them.
 */
using System;


namespace ClassifierSystems
{
    public class ZCSClassifier : Classifier, ICloneable
    {
        private double strength;
        
        /// <summary>
        /// Non-positive assignments are ignored, so an update that would drive strength to 0 or
        /// below leaves it unchanged.
        /// </summary>
        public double Strength { get { return strength; } set { if (value > 0) strength = value; } }

        #region Constructors

        public ZCSClassifier(int condSize, int actSize, double wldcrdProb, double initStrength)
        {
            condition = new Condition(condSize, wldcrdProb);
            action = new Action(actSize);
            // A non-positive starting strength falls back to 20.
            strength = (initStrength > 0) ? initStrength : 20;
            numerosity = 1;
        }
        public ZCSClassifier(Condition condition, Action action, double strength)
        {
            if ((condition == null) || (action == null))
                throw new ArgumentNullException("Cannot create classifier from null argument!");

            this.condition = (Condition)condition.Clone();
            this.action = (Action)action.Clone();
            this.strength = (strength > 0) ? strength : 20;
            numerosity = 1;
        }

        #endregion

        public override void Recombine(Classifier classifier)
        {
            if (!(classifier is ZCSClassifier))
                throw new ArgumentException("Cannot recombine different types!");

            ZCSClassifier zCFier = (ZCSClassifier)classifier;
            
            condition.Recombine(zCFier.condition);
            // Actions are swapped whole rather than crossed; both strengths become the mean, so 30
            // and 10 give 20 each.
            action.Swap(zCFier.action);
            strength = zCFier.strength = (zCFier.strength + strength) / 2;
        }

        public static ZCSClassifier operator +(ZCSClassifier parent1, ZCSClassifier parent2)
        {
            if (parent1 == null || parent2 == null)
                throw new ArgumentNullException("Cannot recombine with null!");

            Condition cond = parent1.condition + parent2.condition;
            // The offspring keeps a copy of parent1's action unchanged.
            Action act = (Action)parent1.action.Clone();
            double str = (parent1.strength + parent2.strength) / 2;

            return new ZCSClassifier(cond, act, str);
        }

        #region Overriden Methods
        
        public object Clone()
        {
            // The constructor resets numerosity to 1, so a clone never inherits its source's
            // count.
            return new ZCSClassifier(condition,action,strength);
        }

        public override string ToString()
        {
            return condition.ToString() + " : " + action.ToString() + " -> " + strength.ToString() + " / " + numerosity.ToString();
        }

        #endregion
    }
}
