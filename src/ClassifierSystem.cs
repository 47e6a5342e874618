/*
 * Runs a learning classifier system one step at a time. DetermineAction gathers the population
 * members that match an input into a match set, picks one action, and collects the action set of
 * classifiers advocating it. ReceiveReward then updates strengths and may breed new rules. The
 * abstract base owns the four sets and the step clock, while the zeroth-level variant supplies
 * covering, strength-based credit assignment, and a genetic algorithm whose offspring join the
 * population as members are deleted. Callers must alternate the two calls, because each
 * DetermineAction moves the last action set into the previous action set, where the next reward's
 * bid is paid back.
 */
using System;
using System.Collections;
using System.Text;

namespace ClassifierSystems
{
    /// <summary>
    /// Normal lets the configured action selection policy decide and Explores always uses the set's
    /// default Select. Exploits does the same as Explores but also turns off covering beyond the
    /// empty-match case, secondary cover and the genetic algorithm.
    /// </summary>
    public enum CFSWork { Normal, Explores, Exploits };    
    /// <summary>
    /// Chooses how the genetic algorithm picks parents from the population.
    /// </summary>
    public enum Selection { Roulette, Tournament, e_Greedy };
    /// <summary>
    /// Chooses how a classifier is picked for deletion when covering or the genetic algorithm adds
    /// rules.
    /// </summary>
    public enum Elimination { Roulette, Tournament };
    /// <summary>
    /// Only e_Greedy changes the choice in ZCSClassifierSystem.SetActionSet; every other value
    /// falls through to Select.
    /// </summary>
    public enum ActionSelection { Roullete, Greedy, Tournament, e_Greedy }; // Roullete only for prediction array

    /// <summary>
    /// Classifier System - abstract class, provides basic functionality of classifier systems
    /// (only learning component).
    /// </summary>
    public abstract class ClassifierSystem : IClassifierSystem
    {
        protected static Random rand = new Random();

        protected int populationLimit;
        protected int conditionSize;
        protected int actionSize;
        protected double wldCrdProbability; // wildcard probability 
        /// <summary>
        /// Incremented once per step in EmptySets; Reset leaves it unchanged.
        /// </summary>
        protected int systemTime; // current system time

        protected ClassifierSet population;
        protected ClassifierSet matchSet;
        protected ClassifierSet actionSet;
        /// <summary>
        /// Receives the members of the action set at the start of each step, so during reward
        /// handling it holds the classifiers that acted one step earlier.
        /// </summary>
        protected ClassifierSet prevActSet;

        /// <summary>
        /// These hooks run in a fixed order: SetMatchSet and SetActionSet from DetermineAction
        /// after the sets are emptied, then ClassifierEvaluation before GeneticAlgorithm from
        /// ReceiveReward.
        /// </summary>
        protected abstract void SetMatchSet(BitArray state);
        protected abstract Action SetActionSet();  // returns action 
        protected abstract void ClassifierEvaluation(double reward);
        protected abstract void GeneticAlgorithm();


        protected virtual void InitializeParameters()
        {
            // Each condition bit produced by covering becomes a wildcard with this probability,
            // one in three by default.
            wldCrdProbability = 0.3333333333333333;
            systemTime = 0;
        }

        #region Properties

        public int PopulationLimit { get { return populationLimit; } } // maximum size of RuleSet
        public int PopulationSize { get { return population.Count; } } // current RuleSet size
        public int PopulationCount { get { return population.CountMacro; } } // current number of classifiers in RuleSet 
        public int ConditionSize { get { return conditionSize; } }
        public int ActionSize { get { return actionSize; } }
        public double WldCrdProbability
        {
            get { return wldCrdProbability; }
            // Values outside 0 inclusive to 1 exclusive are silently ignored, a pattern the
            // parameter setters below share.
            set { if (value >= 0 && value < 1) wldCrdProbability = value; }
        }
        public int SystemTime { get { return systemTime; } }

        #endregion

        #region IClassifierSystem Members

        public virtual BitArray DetermineAction(BitArray state)
        {
            // A state of the wrong length is rejected before any set is touched or the clock
            // advances.
            if (state.Count != conditionSize)
                throw new ArgumentOutOfRangeException("State is not same size as condition!");

            EmptySets();
            SetMatchSet(state);
            Action action = SetActionSet();

            return action.ToBitArray();
        }

        public virtual void ReceiveReward(double reward)
        {
            ClassifierEvaluation(reward);
            GeneticAlgorithm();
        }

        #endregion

        /// <summary>
        /// Copies the current action set into the previous one before clearing it, so the
        /// classifiers that just acted are kept for the next reward; the copy must happen before
        /// actionSet.Clear.
        /// </summary>
        protected virtual void EmptySets()
        {
            prevActSet.Clear();
            foreach (Classifier cFier in actionSet)
                prevActSet.Insert(cFier);

            matchSet.Clear();
            actionSet.Clear();

            systemTime++;
        }
        /// <summary>
        /// Unlike EmptySets, this also drops the previous action set, so the next reward pays no
        /// bid backward; the population and system time are kept.
        /// </summary>
        public virtual void Reset()
        {
            matchSet.Clear();
            actionSet.Clear();
            prevActSet.Clear();
        }
        
        #region Overriden Methods

        public override string ToString()
        {
            StringBuilder temp = new StringBuilder();

            temp.AppendLine("Rule Set");
            temp.AppendLine();
            temp.AppendLine(population.ToString());

            temp.AppendLine();
            temp.AppendLine("Match Set");
            temp.AppendLine();
            temp.AppendLine(matchSet.ToString());

            temp.AppendLine();
            temp.AppendLine("Action Set");
            temp.AppendLine();
            temp.AppendLine(actionSet.ToString());

            temp.AppendLine();
            temp.AppendLine("Previous Action Set");
            temp.AppendLine();
            temp.AppendLine(prevActSet.ToString());

            return temp.ToString();
        }


        public string PopulationToString()
        {
            return population.ToString();
        }

        public string MatchSetToString()
        {
            return matchSet.ToString();
        }

        public string ActionSetToString()
        {
            return actionSet.ToString();
        }

        public string PrevActSetToString()
        {
            return prevActSet.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Zeroth level Classifier System - ZCS
    /// </summary>
    public class ZCSClassifierSystem : ClassifierSystem
    {
        /// <summary>
        /// Text snapshots refreshed by LogState, ReceiveReward and GeneticAlgorithm and exposed
        /// through the log properties for inspection.
        /// </summary>
        private string logLastGAInvocation;
        private string logCurrentState;
        private string logLastState;
        private string logLastMS;
        private string logLastAS;
        private string logLastPAS;

        #region Algorithm Parameters

        // Reward
        private double initialStrength;

        // Learning
        private double beta; // Learning rate
        private double gamma; // Discount factor
        private double tau; // Tax rate

        // Genetic algorithm
        private double gaFiringRate; // Threshold of firing genetic algorithm
        private double crossoverRate; // Probability of using two-point crossover
        private double mutationRate; // Probability of mutating each locus
        private double strengthReduce; // Reducing rate

        // Covering and secondary cover
        private double coverFiringRate;
        private double explorProbability; // is used also in e-greedey exploration as probability
        /// <summary>
        /// When true, SetMatchSet may add an extra low-strength cover rule on some steps.
        /// </summary>
        private bool secondaryCover;

        private CFSWork work;
        private Selection selection;
        private Elimination elimination;
        private double tourProportion;
        private ActionSelection actSelection;

        #endregion

        #region Consructors

        public ZCSClassifierSystem(int populationLimit, int conditionSize, int actionSize)
        {
            if (populationLimit <= 0 || conditionSize <= 0 || actionSize <= 0)
                throw new ArgumentOutOfRangeException("Arguments values must be greater then 0!");

            // Only the population is bounded by the limit; the three working sets are created
            // without one.
            population = new ZCSClassifierSet(populationLimit);
            matchSet = new ZCSClassifierSet();
            actionSet = new ZCSClassifierSet();
            prevActSet = new ZCSClassifierSet();

            this.populationLimit = populationLimit;
            this.conditionSize = conditionSize;
            this.actionSize = actionSize;

            logLastGAInvocation = "";
            logCurrentState = "";
            logLastState = "";
            logLastMS = "";
            logLastAS = "";
            logLastPAS = "";

            // Loads the default rates and policies; each can then be changed through the
            // properties before the first step.
            InitializeParameters();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Same sequence as the base method with the input recorded first, so the log holds the
        /// state that produced this step's action.
        /// </summary>
        public override BitArray DetermineAction(BitArray state)
        {
            if (state.Count != conditionSize)
                throw new ArgumentOutOfRangeException("State is not same size as condition!");

            LogState(state);

            EmptySets();
            SetMatchSet(state);
            Action action = SetActionSet();

            return action.ToBitArray();
        }


        private void LogState(BitArray state)
        {
            logCurrentState = "";
            foreach (bool locus in state)
                logCurrentState += locus ? "1" : "0";
        }

        #endregion

        #region Action System Steps

        /// <summary>
        /// Collects every population member that matches the state, then covers. An empty match set
        /// is always covered, even when exploiting, so SetActionSet always has a classifier to
        /// pick; otherwise a total strength under initialStrength triggers cover outside
        /// exploitation. A second cover fires when the total is below coverFiringRate times the
        /// population average, seeded at that average: with the defaults and an average of 40, a
        /// total under 20 adds a rule of strength 40.
        /// </summary>
        protected override void SetMatchSet(BitArray state)
        {
            // Contruct match set
            foreach (ZCSClassifier fier in population)
                if (fier.ConditionMatch(state))
                    matchSet.Insert(fier);

            // If no matching classifiers/classifier with low matching strength-- cover
            if (matchSet.Count == 0 || (((ZCSClassifierSet)matchSet).TotalStrength() < initialStrength && (work != CFSWork.Exploits)))
                Cover(state, initialStrength);


            // Population not have enough diversity
            if (((ZCSClassifierSet)matchSet).TotalStrength() < coverFiringRate * ((ZCSClassifierSet)population).AvgStrength() && work != CFSWork.Exploits)

                Cover(state, ((ZCSClassifierSet)population).AvgStrength());


            // Discourage overgeneralization
            if (secondaryCover && rand.NextDouble() < explorProbability && work != CFSWork.Exploits)
            {
                // The new rule's strength uses the smaller of the two averages, scaled by a random
                // factor and by gamma(1 - beta)(1 - tau), which is 0.71 x 0.8 x 0.9 = 0.5112 with
                // the defaults, so it starts below both averages.
                if (((ZCSClassifierSet)matchSet).AvgStrength() > ((ZCSClassifierSet)population).AvgStrength())
                    Cover(state, rand.NextDouble() * gamma * (1 - beta) * (1 - tau) * ((ZCSClassifierSet)population).AvgStrength());
                else
                    Cover(state, rand.NextDouble() * gamma * (1 - beta) * (1 - tau) * ((ZCSClassifierSet)matchSet).AvgStrength());
            }
        }

        /// <summary>
        /// Builds a rule from the current state with a random wildcard mask and a random action,
        /// deletes one member by the elimination policy, then adds the new rule to the population
        /// and the match set.
        /// </summary>
        private void Cover(BitArray state, double initStr)
        {
            // Contruct match with wild card
            BitArray wildcard = new BitArray(state.Count);

            // Each mask bit is set with probability wldCrdProbability.
            for (int i = 0; i < wildcard.Count; i++)
                if (rand.NextDouble() < wldCrdProbability)
                    wildcard[i] = true;

            // Create classifier from matching part of current system state
            ZCSClassifier covClass = new ZCSClassifier(new Condition(state, wildcard), new Action(actionSize),initStr);
            
            // Make rule for eliminating classifier from population 
            switch (elimination)
            {
                case Elimination.Tournament:
                    Classifier deleted = population.Delete(tourProportion);
                    // A classifier is pulled from the match and previous action sets only if it
                    // had a single copy and is now gone from the population; the action set needs
                    // no purge because EmptySets cleared it before matching.
                    if (deleted != null && deleted.Numerosity == 1 && !population.Contains(deleted))
                    { matchSet.Remove(deleted); prevActSet.Remove(deleted); }
                    break;
                default:
                    deleted = population.Delete();
                    if (deleted != null && deleted.Numerosity == 1 && !population.Contains(deleted))
                    { matchSet.Remove(deleted); prevActSet.Remove(deleted); }
                    break;
            }

            population.Include(covClass);
            if (!matchSet.Contains(covClass)) matchSet.Insert(covClass);

            matchSet.RefreshCounter();
            prevActSet.RefreshCounter();
        }

        /// <summary>
        /// Picks one matching classifier and takes its action; every match-set member with an equal
        /// action then forms the action set.
        /// </summary>
        protected override Action SetActionSet()
        {
            // Normal work consults actSelection, where only e_Greedy differs; the other work modes
            // always call Select. The match set is non-empty here because SetMatchSet covers an
            // empty one.
            Classifier selCFier;

            // If the work is normal - select one classifier according to the selection policy
            //  else select one randomlyx
            if (work == CFSWork.Normal)
            {
                // Select one classifier according to the action selection policy
                switch (actSelection)
                {
                    case ActionSelection.e_Greedy:
                        selCFier = matchSet.SelectGreedy(explorProbability);
                        break;
                    default:
                        selCFier = matchSet.Select();
                        break;
                }
            }
            else
                selCFier = matchSet.Select();

            // This is a copy, so the returned action can be handed out without touching the
            // classifier.
            Action action = selCFier.GetAction();

            // Construct action set
            foreach (ZCSClassifier fier in matchSet)
                if (fier.ActionEquals(action)) actionSet.Insert(fier);

            return action;
        }

        #endregion        
        
        #region Implementation of IClassifierSystem - Delayed Reward Learning

        // For infrequnet reward signal
        public override void ReceiveReward(double reward)
        {
            // Strengths are updated before any breeding, so parent selection already sees this
            // reward. The genetic algorithm then runs with probability gaFiringRate / 2, which is
            // 0.0625 by default, and never when exploiting.
            ClassifierEvaluation(reward);

            // Random invokation of ga based on firing rate
            if (rand.NextDouble() < gaFiringRate / 2 && work != CFSWork.Exploits)
                GeneticAlgorithm();

            // Snapshots are taken after evaluation and any breeding, and logLastState gets the
            // state that led to the rewarded action.
            logLastMS = matchSet.ToString();
            logLastAS = actionSet.ToString();
            logLastPAS = prevActSet.ToString();
            logLastState = logCurrentState;
        }

        #endregion

        #region Action System Steps - Reward Learning

        /// <summary>
        /// Applies the ZCS strength update. Match-set members outside the action set are taxed by
        /// the factor 1 - tau. Each action-set member pays a bid of beta times strength times
        /// numerosity, keeps (1 - beta) of its strength and gains an equal share of beta times the
        /// reward. The summed bid is then split among the previous action set, discounted by gamma.
        /// </summary>
        protected override void ClassifierEvaluation(double reward)
        {
            // Bid
            double totalBid = 0;

            // Diminish strengths
            foreach (ZCSClassifier fier in matchSet)
                if (!actionSet.Contains(fier))
                    fier.Strength *= (1 - tau);

            // The bid is read before the strength cut: with beta 0.2, one member of strength 20
            // and numerosity 1, and a reward of 100, the bid is 4 and the strength becomes 16 + 20
            // = 36.
            foreach (ZCSClassifier fier in actionSet)
            {
                totalBid += beta * fier.Strength * fier.Numerosity;
                fier.Strength *= (1 - beta);
                fier.Strength += beta * reward / actionSet.Count;
            }

            // With the default gamma 0.71, a bid of 4 split over two previous members adds 1.42 to
            // each; an empty previous set receives nothing, so the bid is dropped.
            foreach (ZCSClassifier fier in prevActSet)
                fier.Strength += gamma * (totalBid / prevActSet.Count);
        }

        #endregion

        #region Discovery Component

        /// <summary>
        /// Breeds two offspring from two parents chosen by the selection policy and adds them to
        /// the population, then deletes two members by the elimination policy.
        /// </summary>
        protected override void GeneticAlgorithm()
        {
            ZCSClassifier parent1, parent2;

            switch (selection)
            {
                case Selection.Tournament:
                    parent1 = (ZCSClassifier)population.Select(tourProportion);
                    parent2 = (ZCSClassifier)population.Select(tourProportion);
                    break;
                case Selection.e_Greedy:
                    parent1 = (ZCSClassifier)population.SelectGreedy(explorProbability);
                    parent2 = (ZCSClassifier)population.SelectGreedy(explorProbability);
                    break;
                default:
                    parent1 = (ZCSClassifier)population.Select();
                    parent2 = (ZCSClassifier)population.Select();
                    break;
            }


            // The offspring are copies, so crossover and mutation never change the parents in the
            // population.
            ZCSClassifier son1 = (ZCSClassifier)parent1.Clone();
            ZCSClassifier son2 = (ZCSClassifier)parent2.Clone();

            //numerosity == 1
            son1.Numerosity = 1;
            son2.Numerosity = 1;

            // With crossoverRate 0.5, half of the invocations recombine, which also sets both
            // offspring to the mean of their strengths.
            if (rand.NextDouble() < crossoverRate)
                son1.Recombine(son2);

            son1.Mutate(mutationRate);
            son2.Mutate(mutationRate);

            // Reducing strengths
            son1.Strength *= strengthReduce;
            // By default the offspring start at a tenth of their strength, so a strength of 30
            // becomes 3.
            son2.Strength *= strengthReduce;

            population.Include(son1);
            population.Include(son2);


            logLastGAInvocation = "";
            logLastGAInvocation += parent1.ToString() + '\n';
            logLastGAInvocation += parent2.ToString() + '\n';
            logLastGAInvocation += son1.ToString() + '\n';
            logLastGAInvocation += son2.ToString() + '\n';

            // Make rule for eliminating classifier from population

            Classifier deleted = null;
            switch (elimination)
            {
                case Elimination.Tournament:
                    // Unlike in Cover, the action set is also purged here, since the genetic
                    // algorithm runs while the step's action set still exists.
                    deleted = population.Delete(tourProportion);
                    if (deleted != null && deleted.Numerosity == 1 && !population.Contains(deleted))
                    { matchSet.Remove(deleted); actionSet.Remove(deleted); prevActSet.Remove(deleted); }

                    deleted = population.Delete(tourProportion);
                    if (deleted != null && deleted.Numerosity == 1 && !population.Contains(deleted))
                    { matchSet.Remove(deleted); actionSet.Remove(deleted); prevActSet.Remove(deleted); }
                    break;
                default:
                    deleted = population.Delete();
                    if (deleted != null && deleted.Numerosity == 1 && !population.Contains(deleted))
                    { matchSet.Remove(deleted); actionSet.Remove(deleted); prevActSet.Remove(deleted); }

                    deleted = population.Delete();
                    if (deleted != null && deleted.Numerosity == 1 && !population.Contains(deleted))
                    { matchSet.Remove(deleted); actionSet.Remove(deleted); prevActSet.Remove(deleted); }
                    break;
            }
            // Make sure that sets contain reference to classifers that are only in population
            matchSet.RefreshCounter();
            actionSet.RefreshCounter();
            prevActSet.RefreshCounter();
        }

        #endregion

        #region Log Properties

        public string LogLastGAInvocation { get { return logLastGAInvocation; } }
        public string LogLastState { get { return logLastState; } }
        public string LogLastMS { get { return logLastMS; } }
        public string LogLastAS { get { return logLastAS; } }
        public string LogLastPAS { get { return logLastPAS; } }

        #endregion

        #region Algorithm Parameters Methods & Properties

        /// <summary>
        /// With these defaults, tau 0.1 means a non-acting match member loses a tenth of its
        /// strength per reward, and beta 0.2 means an acting member gives a fifth of its strength
        /// as its bid.
        /// </summary>
        protected override void InitializeParameters()
        {
            base.InitializeParameters();
            initialStrength = 20;
            beta = 0.2;
            gamma = 0.71;
            tau = 0.1;
            gaFiringRate = 0.125;
            crossoverRate = 0.5;
            mutationRate = 0.005;
            strengthReduce = 0.1;
            explorProbability = 0.0625;
            coverFiringRate = 0.5;
            secondaryCover = false;
            work = CFSWork.Normal;
            selection = Selection.Roulette;
            elimination = Elimination.Roulette;
            tourProportion = 0.4;
            actSelection = ActionSelection.Roullete;
        }

        /// <summary>
        /// Each setter below ignores a value outside its range instead of throwing, keeping the
        /// previous value.
        /// </summary>
        public double InitialStrength
        {
            get { return initialStrength; }
            set { if (value > 0) initialStrength = value; }
        }
        public double LearningRate
        {
            get { return beta; }
            set { if (value >= 0 && value < 1) beta = value; }
        }
        public double DiscountFactor
        {
            get { return gamma; }
            set { if (value >= 0 && value < 1) gamma = value; }
        }
        public double Tax
        {
            get { return tau; }
            set { if (value >= 0 && value < 1) tau = value; }
        }
        public double GAFiringRate
        {
            get { return gaFiringRate; }
            set { if (value >= 0 && value < 1) gaFiringRate = value; }
        }
        public double CrossoverRate
        {
            get { return crossoverRate; }
            set { if (value >= 0 && value < 1) crossoverRate = value; }
        }
        public double MutationRate
        {
            get { return mutationRate; }
            set { if (value >= 0 && value < 1) mutationRate = value; }
        }
        public double StrengthReduce
        {
            get { return strengthReduce; }
            set { if (value >= 0 && value < 1) strengthReduce = value; }
        }
        public double CoverFiringRate
        {
            get { return coverFiringRate; }
            set { if (value >= 0 && value < 1) coverFiringRate = value; }
        }
        public double ExplorProbability
        {
            get { return explorProbability; }
            set { if (value >= 0 && value < 1) explorProbability = value; }
        }
        public bool SecondaryCover
        {
            get { return secondaryCover; }
            set { secondaryCover = value; }
        }
        public CFSWork Work
        {
            get { return work; }
            set { work = value; }  
        }
        public Selection Selection
        {
            get { return selection;}
            set { selection = value;} 
        }
        public Elimination Elimination
        {
            get { return elimination; }
            set { elimination = value; }
        }
        public double TournamentProportion
        {
            get { return tourProportion; }
            // Unlike the rates, the tournament proportion accepts 1 but not 0.
            set { if (value > 0 && value <= 1) tourProportion = value; }
        }
        public ActionSelection ActSelection
        {
            get { return actSelection; }
            set { actSelection = value; } 
        }

        #endregion
    }
}
