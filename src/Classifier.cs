/*
 * Abstract rule that pairs a Condition with an Action plus a numerosity count, giving concrete
 * classifier types shared matching, mutation, generality comparison and content-based equality.
 * Subclasses set the three protected fields in their constructors and supply Recombine.
 */
using System;
using System.Collections;

namespace ClassifierSystems
{
    public abstract class Classifier
    {
        protected static Random rand = new Random();

        protected Condition condition;
        protected Action action;
        protected int numerosity;

        public abstract void Recombine(Classifier classifier);
        
        /// <summary>
        /// Assignments below 1 are silently ignored.
        /// </summary>
        public int Numerosity { get { return numerosity; } set { if (value >= 1) numerosity = value; } }
        public int ActionSize { get { return action.Size; } }
        public int ConditionSize { get { return condition.Size; } }

        #region Public Methods

        public virtual void Mutate(double pm)
        {
            condition.Mutate(pm);
            action.Mutate(pm);
        }

        public Action GetAction()
        {
            // Returns a copy, so a caller that changes the result cannot alter this classifier's
            // action.
            return (Action)action.Clone();
        }

        public bool ActionEquals(Action act)
        {
            return action.Equals(act);
        }

        public bool ConditionEquals(Condition cond)
        {
            return condition.Equals(cond);
        }

        public bool ConditionMatch(BitArray state)
        {
            return condition.Match(state);
        }

        public bool MoreGeneral(Classifier classifier)
        {
            if (classifier == null)
                throw new ArgumentNullException("Cannot compare with null!");

            // Both classifiers must be the same runtime type with equal condition and action
            // sizes; only the conditions are then compared.
            if (GetType() != classifier.GetType() ||
                condition.Size != classifier.condition.Size ||
                action.Size != classifier.action.Size)
                throw new ArgumentException("Argument is not compatible for comparison!");

            return condition.MoreGeneral(classifier.condition);
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Combines the condition and action hash codes, so equal classifiers hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return condition.GetHashCode() ^ action.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The same runtime type is required, and neither numerosity nor any subclass field
            // such as strength is compared, so two copies with different counts are equal.
            if (obj != null && GetType() == obj.GetType())
            {
                Classifier classifier = (Classifier)obj;
                return condition.Equals(classifier.condition) && action.Equals(classifier.action);
            }

            return false;
        }

        public override string ToString()
        {
            return condition.ToString() + " : " + action.ToString();
        }

        #endregion

    }
}
