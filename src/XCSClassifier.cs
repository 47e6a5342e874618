using System;

namespace ClassifierSystems
{
    /// <summary>
    /// Classifier specified for XCS classifier system.
    /// Implements Clone and recombinate methods.
    /// </summary>
    public class XCSClassifier : Classifier, ICloneable
    {

        #region Fields

        /// <summary>
        /// Classifier payoff. Might consist only positive number >=0!
        /// </summary>
        private double payoff;
        
        /// <summary>
        /// Prediction error. Might be only positive number >=0! 
        /// </summary>
        private double error;

        /// <summary>
        /// Classifier's fitness. Might be only positive numer >0.
        /// BUT MIGHT NOT EXISTS A WHEN TRING TO DEVIDE BY IT!
        /// </summary>
        private double fitness;

        /// <summary>
        /// Experience. How many times classifier had been executed.
        /// </summary>
        private int experience;

        /// <summary>
        /// Used to define the time when the classifier was last in 
        /// a action set.
        /// </summary>
        private int timeStamp;

        /// <summary>
        /// Action Set size estimate. Might be only positive number >=0!
        /// </summary>
        private double actSetSize;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Exposes this->payoff.
        /// </summary>
        public double Payoff
        {
            get
            {
                return payoff;
            }
            set
            {
                // Setters ignore out-of-range values silently and keep the previous value rather
                // than throwing.
                if (value >= 0.0)
                    payoff = value;
            }
        }

        /// <summary>
        /// Exposes this->error.
        /// </summary>
        public double Error
        {
            get
            {
                return error;
            }
            set
            {
                if (value >= 0.0)
                    error = value;
            }
        }

        /// <summary>
        /// Exposes this->fitness.
        /// </summary>
        public double Fitness
        {
            get
            {
                return fitness;
            }
            set
            {
                // Fitness must stay strictly positive because the set divides by it when weighting
                // deletions.
                if (value > 0)
                    fitness = value;
            }
        }

        /// <summary>
        /// Exposes this->experience.
        /// </summary>
        public int Experience
        {
            get
            {
                return experience;
            }
            set
            {
                if (value >= 0)
                    experience = value;
            }
        }

        /// <summary>
        /// Exposes this->timeStamp.
        /// </summary>
        public int TimeStamp
        {
            get
            {
                return timeStamp;
            }
            set
            {
                if (value >= 0)
                    timeStamp = value;
            }
        }

        /// <summary>
        /// Exposes this->actSetSize (Action Set Size estimate).
        /// </summary>
        public double ActSetSize
        {
            get
            {
                return actSetSize;
            }
            set
            {
                if (value >= 0.0)
                    actSetSize = value;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// XCSClassifier constructor. Initializations includes CONDITION and
        /// ACTION classifier and otheer variables. Somes parameters MIGHT be out of bounds!
        /// </summary>
        /// <param name="condSize">Length of conditional part.</param>
        /// <param name="actSize">Length of action part.</param>
        /// <param name="wldcrdProb">Denotes probability that an element in the conditional part
        /// will be generated as a Wildcard. From 0 to 1.</param>
        /// <param name="initPayoff">Payoff parameter initialization.Out of range -> 10.</param>
        /// <param name="initError">Error parameter initialization.Out of range -> 10.</param>
        /// <param name="initFitness">Fitness parameter initialization. Out of range -> 0.1.</param>
        public XCSClassifier(int condSize, int actSize, double wldcrdProb,
            double initPayoff, double initError, double initFitness)
        {
            condition = new Condition(condSize, wldcrdProb);
            action = new Action(actSize);
            // Out-of-range initial values fall back to 10, 10 and 0.1.
            payoff = (initPayoff >= 0) ? initPayoff : 10;
            error = (initError >= 0) ? initError : 10;
            fitness = (initFitness > 0) ? initFitness : 0.1;
            numerosity = 1;
            experience = 0;
            timeStamp = 0;
            actSetSize = 0;
        }

        /// <summary>
        /// XCSClassifier constructor. PArametrized constructor which generates 
        /// XCSClassifier from given params. Somes parameters MIGHT be out of bounds!
        /// </summary>
        /// <param name="condition">Condition for classifier.</param>
        /// <param name="action">Action part.</param>
        /// <param name="payoff">Payoff parameter.Out of range -> 10.</param>
        /// <param name="error">Error parameter.Out of range -> 10.</param>
        /// <param name="fitness">Fitness parameter.Out of range -> 0.1.</param>
        /// <exception cref="ArgumentNullException">Thrown when Condition or Action is null.</exception>
        public XCSClassifier(Condition condition, Action action, double payoff, double error,
            double fitness)
        {
            if ((condition == null) || (action == null))
                throw new ArgumentNullException("Cannot create classifier from null argument!");

            // Condition and action are cloned so the new rule never shares them with the caller's
            // objects.
            this.condition = (Condition)condition.Clone();
            this.action = (Action)action.Clone();
            this.payoff = (payoff >= 0) ? payoff : 10;
            this.error = (error >= 0) ? error : 10;
            this.fitness = (fitness > 0) ? fitness : 0.1;
            numerosity = 1;
            experience = 0;
            timeStamp = 0;
            actSetSize = 0;
        }

        #endregion Constructors
        
        #region Classifier Methods

        /// <summary>
        /// [Re-Combination]. Implements recombination of two XCS classifiers.
        /// ((Conditional and action parts are recombinated.)).   
        /// </summary>
        /// <param name="classifier">Classifier for recombination.</param>
        /// <exception cref="ArgumentException">Thrown when type is different.</exception>
        public override void Recombine(Classifier classifier)
        {
            if(! (classifier is XCSClassifier))
                throw new ArgumentException("Cannot recombine different types!");

            XCSClassifier cls=(XCSClassifier)classifier;
            // Both this rule and the argument are changed in place; afterwards they share averaged
            // payoff, error and fitness.
            condition.Recombine(cls.condition);
            action.Recombine(cls.action);
            this.payoff = (payoff + cls.payoff) / 2.0;
            cls.payoff = this.payoff;
            this.error = (error + cls.error) / 2.0;
            cls.error = this.error;
            // Offspring fitness is a tenth of the parents' mean. Example: parents 0.4 and 0.6 give
            // 0.1 * 0.5 = 0.05.
            this.fitness = 0.1 * (fitness + cls.fitness) / 2.0;
            cls.fitness = this.fitness; 
        }

        #endregion Classifier Methods
        
        #region Othert Methods

        /// <summary>
        /// [Re-Combination]. Returns new XCSClassifier created by recombination of two XCS classifiers.
        /// (Conditional and action parts are recombinated.)
        /// </summary>
        /// <param name="parent1">First classifier.</param>
        /// <param name="parent2">Second classifier.</param>
        /// <returns>Recombinated XCSClassifier.</returns>
        /// <exception cref="ArgumentNullException">Thrown when one of classifiers is null. .</exception>
        public static XCSClassifier operator +(XCSClassifier parent1, XCSClassifier parent2)
        {
            if ((parent1 == null) || (parent2 == null))
                throw new ArgumentNullException("Cannot recombine with null!");

            Condition cond = parent1.condition + parent2.condition;
            Action act = parent1.action + parent2.action;
            double payoff = (parent1.payoff + parent2.payoff) / 2.0;
            double error = (parent1.error + parent2.error) / 2.0;
            // Same fitness reduction as Recombine, but the parents are left unchanged and a new
            // rule with numerosity 1 is returned.
            double fitness = 0.1 * (parent1.fitness + parent2.fitness) / 2.0;
            return new XCSClassifier(cond, act, payoff, error, fitness);
        }

        /// <summary>
        /// [Cloning]
        /// Implements Clone method from interface Icloneable. 
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The constructor clones condition and action and resets the counters, so they are
            // copied over after construction.
            XCSClassifier cls = new XCSClassifier(condition, action, payoff, error, fitness);
            cls.experience = this.experience;
            cls.actSetSize = this.actSetSize;
            cls.timeStamp = this.timeStamp;
            // Numerosity is copied too, so inserting a clone adds as many copies as the source
            // has.
            cls.numerosity = this.numerosity;
            return cls;
        }

        /// <summary>
        /// Protected class members stored and sorted in single string. 
        /// Conditional: Action -> payoff; error; fitness / numerosity
        /// </summary>
        /// <returns>Protected class members stored and sorted in single string.</returns>
        public override string ToString()
        {
            return condition.ToString() + " : " + action + " -> " + payoff +
                " ; " + error + " ; " + fitness + " / " + numerosity;
        } 

        #endregion
    }
}
