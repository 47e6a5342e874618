using System;
using System.Collections;

/// <summary>
/// Action selection strategies.
/// </summary>
public enum ActionSelection
{
    Roullete = 1,
    e_Greedy
}

/// <summary>
/// Used for definition the deletion algorithm.
/// </summary>
public enum Elimination
{
    Roulette = 1,
    Tournament
}

/// <summary>
/// Strategies for exploration and exploitation of the learning space.
/// </summary>
public enum Selection
{
    Roulette = 1,
    Tournament,
    e_Greedy
}

/// <summary>
/// Used to define what are we doing right now! Exploration or Exploitation!
/// </summary>
public enum CFSWork
{
    Normal = 1,
    Explores,
    Exploits
}

namespace ClassifierSystems
{
    /// <summary>
    /// XCS classifier set. 
    /// Stores all the stuff that we need.
    /// Provides multiple selection, elimination and other methods.
    /// </summary>
    public class XCSClassifierSet : ClassifierSet
    {

        #region Fields

        /// <summary>
        /// Treshold for maximum experience.
        /// </summary>
        private int deletionTreshold;
        /// <summary>
        /// Labda linear error treshold.
        /// </summary>
        private double delta;
        /// <summary>
        /// Used to determine deletion algorithm.
        /// </summary>
        bool delVote;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Exposes this->deletionTreshold.
        /// </summary>
        public int DeletionTreshold
        {
            get
            {
                return deletionTreshold;
            }
            set
            {
                if (value >= 0)
                    deletionTreshold = value;
            }
        }

        /// <summary>
        /// Exposes this->delta.
        /// </summary>
        public double Delta
        {
            get
            {
                return delta;
            }
            set
            {
                if ((value >= 0.0) && (value < 1.0))
                    delta = value;
            }
        }

        /// <summary>
        /// Exposes this->delVote.
        /// </summary>
        public bool DelVote
        {
            get
            {
                return delVote;
            }
            set
            {
                delVote = value;
            }
        } 

        #endregion Properties

        #region Constructors

        /// <summary>
        /// XCSClassifierSet default constructor.
        /// </summary>
        public XCSClassifierSet()
        {
            classifierSet = new ArrayList();
            currentSize = 0;
            deletionBound = 0;
            deletionTreshold = 20;
            delta = 0.1;
            this.delVote = true;
        }

        /// <summary>
        /// XCSClassifierSet constructor. Constructs set with given deletionBound param.
        /// </summary>
        /// <param name="deletionBound"></param>
        public XCSClassifierSet(int deletionBound)
        {
            classifierSet = new ArrayList();
            currentSize = 0;
            this.deletionBound = (deletionBound >= 0) ? deletionBound : 0;
            deletionTreshold = 20;
            delta = 0.1;
            this.delVote = true;
        }

        #endregion Constructors

        #region ClassifierSet Methods

        /// <summary>
        /// Abstract class method.
        /// Inserts specified classifier into this set.
        /// </summary>
        /// <param name="classifier">Classifier to be inserted.</param>
        /// <exception cref="ArgumentException">Thorws ArgumentException if wrong type was 
        /// specified.!</exception>
        public override void Insert(Classifier classifier)
        {
            if (classifier is XCSClassifier)
                base.Insert(classifier);
            else
                throw new ArgumentException("Cannot insert different type!");
        }

        /// <summary>
        /// Abstract class method.
        /// Includes given classifier into set. 
        /// If condition/action pair already exists, merges them: 
        /// numerosity is increased, other parameters are proportionaly calculated accordingly.
        /// </summary>
        /// <param name="classifier">Classifier whitch is to be included.</param>
        /// <exception cref="ArgumentException">Thrown if different type is inserted.</exception>
        public override void Include(Classifier classifier)
        {
            
            if (classifier is XCSClassifier )
            {
                // A match merges the incoming rule into the stored one and returns, so the
                // incoming object is never added to the list and each condition/action pair
                // appears at most once.
                foreach (XCSClassifier cls in classifierSet)                
                        if (cls.Equals(classifier)){
                            // currentSize counts micro-classifiers (sum of numerosities), not list
                            // entries, so it grows by the incoming numerosity either way.
                            currentSize += classifier.Numerosity;
                            
                            // Each parameter becomes a numerosity-weighted mean. Example: payoff
                            // 10 at numerosity 3 merged with payoff 20 at numerosity 1 gives (30 +
                            // 20) / 4 = 12.5.
                            cls.Payoff = ((cls.Payoff * cls.Numerosity) 
                                + ((XCSClassifier)classifier).Payoff * classifier.Numerosity)
                                / (cls.Numerosity + classifier.Numerosity);
                            cls.Error = ((cls.Error * cls.Numerosity) 
                                + ((XCSClassifier)classifier).Error * classifier.Numerosity)
                                / (cls.Numerosity + classifier.Numerosity);
                            cls.Fitness = ((cls.Fitness * cls.Numerosity) 
                                + ((XCSClassifier)classifier).Fitness * classifier.Numerosity)
                                / (cls.Numerosity + classifier.Numerosity);
                            cls.Experience = ((cls.Experience * cls.Numerosity) 
                                + ((XCSClassifier)classifier).Experience * classifier.Numerosity)
                                / (cls.Numerosity + classifier.Numerosity);
                            // The cast truncates toward zero, so a weighted mean of 2.75 is stored
                            // as 2.
                            cls.ActSetSize = (int)(((cls.ActSetSize * cls.Numerosity) 
                                + ((XCSClassifier)classifier).ActSetSize * classifier.Numerosity)
                                / (cls.Numerosity + classifier.Numerosity));
                            // Integer arithmetic here, so the merged time stamp is rounded down.
                            cls.TimeStamp = ((cls.TimeStamp * cls.Numerosity) 
                                + ((XCSClassifier)classifier).TimeStamp * classifier.Numerosity)
                                / (cls.Numerosity + classifier.Numerosity);

                            // Numerosity must be raised only after every average above, since each
                            // one divides by the old sum of the two numerosities.
                            cls.Numerosity += classifier.Numerosity;
                            return;
                        }
               
                classifierSet.Add(classifier);
                currentSize += classifier.Numerosity;
                
            }
            else
                throw new ArgumentException("Cannot insert different type!");
        }

        /// <summary>
        /// [Self-organization]. 
        /// Roullete wheel selection. Selects one random classifier from entire set.
        /// </summary>
        /// <returns>Specified classifier.</returns>
        protected override Classifier RoulleteWheelSelection()
        {
            // The wheel spans fitness times numerosity per rule, so a rule with numerosity 3 has
            // three times the slice of an equal single rule.
            double weight = TotalFitness() * rand.NextDouble();
            double localWeight = 0;
            foreach(XCSClassifier cls in classifierSet)
            {
                localWeight += cls.Fitness * cls.Numerosity;
                if (weight <= localWeight) return cls;
            }
            // Reached on an empty set, where the total and so the weight are zero but no rule is
            // visited.
            return null;
        }

        /// <summary>
        /// [Self-organization].
        /// Tournament selection. Selects the best classifier on random subset size m of current 
        /// classifier set.
        /// </summary>
        /// <param name="tourProportion">Size of random subset on basis of current set size 
        /// (Greater then 0 and lower than or equal to 1!).</param>
        /// <returns>Specified classifier.</returns>
        protected override Classifier TournamentSelection(double tourProportion)
        {
            if ((tourProportion <= 0.0) || (tourProportion > 1.0))
                throw new
                    ArgumentOutOfRangeException
                    ("tourProportion must be greater then 0 and lower than or equal to 1!");

            if (classifierSet.Count == 0) return null;

            XCSClassifier returnClass=null;

            // Repeats whole passes until some rule wins a draw; each copy (unit of numerosity)
            // gets its own chance at tourProportion, so larger rules are more likely to enter.
            while (returnClass==null) 
            {
                double maxFit = 0;

                // A later rule can replace the current pick only if its fitness is strictly
                // higher, so ties keep the earlier rule.
                foreach (XCSClassifier cls in classifierSet)
                    if (cls.Fitness > maxFit)
                        for (int i = 0; i < cls.Numerosity; i++)
                            if (rand.NextDouble() < tourProportion)
                            {
                                returnClass = cls;
                                maxFit = cls.Fitness;
                                break;
                            }
            }
            return returnClass;
        }

        /// <summary>
        /// [Self-organization].
        /// Roullette wheel elimination. Finds random classifier with the smallest deletion 
        /// vote.
        /// </summary>
        /// <returns>Specified classifier.</returns>
        protected override Classifier RoulleteWheelElimination()
        {            
            double avgFit;
            double weight;
            double localWeight;

            // Guards the division-based weights below against an empty population.
            if (currentSize == 0) return null;            

            // With deletion votes on, the wheel is sized by summed votes; otherwise each rule
            // weighs numerosity / fitness, so low fitness means a larger slice.
            avgFit = (delVote) ? AvgFitness() : 0;
            weight = (delVote) ? TotalDeletionVote(avgFit) * rand.NextDouble(): TotRevFitnes() * rand.NextDouble();
            localWeight = 0;

            foreach (XCSClassifier cls in classifierSet)
            {                
                localWeight += (delVote)?DeletionVote(cls, avgFit): cls.Numerosity / cls.Fitness;
                if (weight <= localWeight)
                {
                    // The entry leaves the list only when its last copy goes; otherwise one copy
                    // is removed by lowering numerosity, keeping currentSize equal to the summed
                    // numerosities.
                    if (cls.Numerosity == 1) classifierSet.Remove(cls);
                    cls.Numerosity--;
                    // The returned object already has its numerosity lowered, to zero if it was
                    // removed.
                    this.currentSize--;
                    return cls;
                }
            }
            return null;
        }

        /// <summary>
        /// [Self-organization].
        /// Tournament elimination. Finds the worst classifier in other way as 
        /// Roullete wheel elimination. 
        /// Chooses classifier with ther lowest deletion vote!
        /// </summary>
        /// <param name="tourProportion">Size of random subset on basis of current set size 
        /// (Greater then 0 and lower than or equal to 1!).</param>
        /// <returns>Specified classifier.</returns>
        protected override Classifier TournamentElimanation(double tourProportion)
        {
            if ((tourProportion <= 0.0) || (tourProportion > 1.0))
                throw new
                    ArgumentOutOfRangeException
                    ("tourProportion must be greater then 0 and lower than or equal to 1!");

            if (classifierSet.Count == 0) return null;

            XCSClassifier returnClass=null;

            while (returnClass==null) 
            {
                double maxDelVote = 0;
                // Computed inside the loop because numerosities are unchanged between passes, so
                // the value is the same on every pass.
                double avgFit=(delVote)?AvgFitness():0;

                foreach (XCSClassifier cls in classifierSet)
                {
                    // The vote is divided per copy so rules compete on vote per micro-classifier,
                    // while the inner loop still gives one draw per copy.
                    double vote=((this.delVote)?(DeletionVote(cls, avgFit) / cls.Numerosity):(1/cls.Fitness));
                    if (vote > maxDelVote)
                        for (int i = 0; i < cls.Numerosity; i++)
                            if (rand.NextDouble() < tourProportion)
                            {
                                returnClass = cls;
                                // Recomputed with the same formula as the local vote just above,
                                // so the two must be changed together.
                                maxDelVote = ((this.delVote)?(DeletionVote(cls, avgFit) / cls.Numerosity):(1/cls.Fitness));
                                break;
                            }
                }
            }

            // Same removal rule as the wheel: drop the entry only at its last copy.
            if (returnClass.Numerosity == 1) classifierSet.Remove(returnClass);
            returnClass.Numerosity -= 1;
            this.currentSize--;
            return returnClass;
        } 

        #endregion ClassifierSet Methods

        #region Other Methods

        /// <summary>
        /// Calculates total fitness.
        /// </summary>
        /// <returns>TotalFitness.</returns>
        public double TotalFitness()
        {
            double total = 0;
            foreach (XCSClassifier cls in classifierSet) total += cls.Fitness * cls.Numerosity;
            return total;
        }

        /// <summary>
        /// Returns averiage fitness.
        /// </summary>
        /// <returns>Average fitness.</returns>
        public double AvgFitness()
        {
            // currentSize is the micro-classifier count, matching the numerosity weighting in
            // TotalFitness; an empty set yields 0 rather than NaN.
            if (currentSize != 0) return TotalFitness() / currentSize;
            return 0;
        }

        /// <summary>
        /// Calculates total reverse fitness.
        /// </summary>
        /// <returns>Reverse fitness.</returns>
        private double TotRevFitnes()
        {
            double total = 0;
            foreach (XCSClassifier cls in classifierSet) total += cls.Numerosity / cls.Fitness;
            return total;
        }

        /// <summary>
        /// Calculates deletion vote.
        /// </summary>
        /// <param name="classifier">Classifier that is voted.</param>
        /// <param name="avgFit">Average fitness.</param>
        /// <returns>voted classifier.</returns>
        private double DeletionVote(XCSClassifier classifier, double avgFit)
        {
            // Base vote is action set size estimate plus one, scaled by numerosity. Example:
            // ActSetSize 4, numerosity 2 gives 10.
            double vote = (1.0 + classifier.ActSetSize) * classifier.Numerosity;
            // Only experienced rules whose per-copy fitness is below delta times the average are
            // penalised, growing the vote by avgFit * numerosity / fitness.
            if ((classifier.Experience > this.deletionTreshold) &&
                (classifier.Fitness / classifier.Numerosity < delta * avgFit))
                vote = vote * avgFit * classifier.Numerosity / classifier.Fitness;
            return vote;
        }

        /// <summary>
        /// Calculates vital amount of deletion votes from all classifiers in set.
        /// </summary>
        /// <param name="avgFit">Average fitness.</param>
        /// <returns>Total deletion vote.</returns>
        private double TotalDeletionVote(double avgFit)
        {
            double total = 0;
            foreach (XCSClassifier cls in classifierSet)
                total += DeletionVote(cls, avgFit);

            return total;
        }

        /// <summary>
        /// Calculates average time stamp of each classifier in set.
        /// </summary>
        /// <returns>Average time stamp.</returns>
        public double AvgClassifierTime()
        {
            double totalTime = 0;

            foreach (XCSClassifier cls in classifierSet)
                totalTime += cls.TimeStamp * cls.Numerosity;

            // Divides by currentSize with no zero check; on an empty set the result is NaN.
            return totalTime / currentSize;
        }

        /// <summary>
        /// Returns fittest element of all population.
        /// </summary>
        /// <returns>classifier with highest fitness</returns>
        public override Classifier GetFittest()
        {
            // The zero check protects the index 0 read below.
            if (currentSize == 0) return null;

            XCSClassifier fittest = (XCSClassifier)classifierSet[0];

            foreach (XCSClassifier cls in classifierSet)
                if (cls.Fitness > fittest.Fitness) fittest = cls;

            return fittest;
        } 

        #endregion Other Methods
       
    }
}
