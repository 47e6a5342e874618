/*
 * Runs an XCS-style learning classifier system. Each step, DetermineAction gathers the
 * population's classifiers whose condition matches the state into a match set, covers with new
 * classifiers when too few actions are present, builds a prediction array from the match set, and
 * picks an action whose classifiers form the action set. ReceiveReward, called after
 * DetermineAction, updates the previous step's action set. It uses the reward held from the
 * previous call plus the discounted best prediction of the current step, then may run a genetic
 * algorithm on that set. Because EmptySets moves the current action set into prevActSet at the
 * start of each step, every update lags one step behind. The population, match, action and
 * previous action sets share classifier objects, so each deletion or subsumption removes a
 * classifier's last copy from all of them and recounts.
 */
using System;
using System.Collections;
using System.Text;

namespace ClassifierSystems
{
    // produkcioni sistem
    public class XCSClassifierSystem : ClassifierSystem
    {
        // parametri
        private double initialPayoff, initialError, initialFitness;
        /// <summary>
        /// alpha scales the accuracy of a classifier whose error reaches epsilon0. beta is the rate
        /// of every estimate and fitness update. gamma discounts the best current prediction in the
        /// payoff target. delta is only passed on to the population.
        /// </summary>
        private double alpha, beta, gamma, delta;
        /// <summary>
        /// epsilon0 is the error below which a classifier counts as fully accurate and may subsume
        /// others; ni is the exponent of the accuracy falloff above it.
        /// </summary>
        private double epsilon0, ni;
        /// <summary>
        /// The GA runs once systemTime exceeds the rounded mean time stamp of the previous action
        /// set by more than this.
        /// </summary>
        private int gaThreshold;
        /// <summary>
        /// crossoverRate is the chance per GA call that the two children recombine; mutationRate is
        /// handed to each child's Mutate.
        /// </summary>
        private double crossoverRate, mutationRate;
        /// <summary>
        /// deletionThreshold is mirrored into the population; a classifier needs experience
        /// strictly above subsumptionThreshold to subsume.
        /// </summary>
        private int deletionThreshold, subsumptionThreshold;
        /// <summary>
        /// gaSubsumption routes children through SubsumeGA, actSetSubsumption runs SubsumeAS after
        /// each evaluation, gradientDescent scales payoff updates by fitness share, and
        /// deletionVote is mirrored into the population.
        /// </summary>
        private bool gaSubsumption, actSetSubsumption, gradientDescent, deletionVote;
        /// <summary>
        /// Used for e-greedy action selection in Normal work and for e-greedy parent selection.
        /// </summary>
        private double explorProbability;
        /// <summary>
        /// Normal defers to actSelection; Exploits takes the best action and skips both the GA and
        /// extra covering; any other mode selects e-greedy with 0.5.
        /// </summary>
        private CFSWork work;
        /// <summary>
        /// Minimum number of distinct actions the match set must offer outside Exploits; covering
        /// adds classifiers until it is reached.
        /// </summary>
        private int coveringFactor;

        private Selection selection;
        /// <summary>
        /// Elimination.Tournament calls Delete with tourProportion; every other value calls the
        /// parameterless Delete.
        /// </summary>
        private Elimination elimination;

        /// <summary>
        /// Passed to the tournament forms of Select and Delete.
        /// </summary>
        private double tourProportion;

        private ActionSelection actSelection;

        /// <summary>
        /// Rebuilt from the match set every step; its MaxPayoff supplies the discounted term for
        /// the previous step's update.
        /// </summary>
        private PredictionArray predictionArray;

        /// <summary>
        /// The reward from the last ReceiveReward, applied at the next evaluation, because the
        /// action set it belongs to is only updated one step later.
        /// </summary>
        private double prevReward;
        
        // log
        private string logLastGAInvocation, logCurrentState, logLastState, logLastMS, logLastAS, logLastPAS, logLastPA;

        /// <summary>
        /// Called at the end of the constructor, after population exists, because it casts
        /// population to XCSClassifierSet to pass the deletion threshold and vote.
        /// </summary>
        protected override void InitializeParameters()
        {
            base.InitializeParameters();
            initialPayoff = 10.0;
            initialError = 10.0;
            initialFitness = 0.1;
            alpha = 0.1;
            beta = 0.2;
            gamma = 0.71;
            delta = 0.1;
            epsilon0 = 10.0;
            ni = 5.0;
            gaThreshold = 25;
            crossoverRate = 0.5;
            mutationRate = 0.005;
            deletionThreshold = 20;
            (population as XCSClassifierSet).DeletionTreshold = deletionThreshold;
            subsumptionThreshold = 20;
            gaSubsumption = true;
            actSetSubsumption = false;
            gradientDescent = true;
            deletionVote = true;
            (population as XCSClassifierSet).DelVote = deletionVote;
            explorProbability = 0.0625;
            coveringFactor = 1;
            work = CFSWork.Normal;
            selection = Selection.Tournament;
            elimination = Elimination.Roulette;
            tourProportion = 0.4;
            actSelection = ActionSelection.e_Greedy;
        }

        // properties
        public double InitialPayof
        {
            get { return initialPayoff; }
            // Out-of-range values are ignored here and in the other checked setters, leaving the
            // old value in place; for example, LearningRate = 1.0 keeps beta at 0.2.
            set { if (value >= 0.0) initialPayoff = value; }
        }

        public double InitialError
        {
            get { return initialError; }
            set { if (value >= 0.0) initialError = value; }
        }

        public double InitialFitness
        {
            get { return initialFitness; }
            set { if (value > 0.0) initialFitness = value; }
        }

        public double EstimationRate
        {
            get { return alpha; }
            set { if (value >= 0.0 && value < 1.0) alpha = value; }
        }

        public double LearningRate
        {
            get { return beta; }
            // A beta of 0 is accepted; it makes 1.0 / beta infinite, so ClassifierEvaluation keeps
            // using the running average and fitness stops changing.
            set { if (value >= 0.0 && value < 1.0) beta = value; }
        }

        public double DiscountFactor
        {
            get { return gamma; }
            set { if (value >= 0.0 && value < 1.0) gamma = value; }
        }

        public double Delta
        {
            get { return delta; }
            set
            {
                if (value >= 0.0 && value < 1.0)
                    delta = value;
                (population as XCSClassifierSet).Delta = delta;
            }
        }

        public double Epsilon0
        {
            get { return epsilon0; }
            set { if (value > 0.0) epsilon0 = value; }
        }

        public double Ni
        {
            get { return ni; }
            set { if (value > 0.0) ni = value; }
        }

        public int GAThreshold
        {
            get { return gaThreshold; }
            set { if (value >= 0) gaThreshold = value; }
        }

        public double CrossoverRate
        {
            get { return crossoverRate; }
            set { if (value >= 0.0 && value < 1.0) crossoverRate = value; }
        }

        public double MutationRate
        {
            get { return mutationRate; }
            set { if (value >= 0.0 && value < 1.0) mutationRate = value; }
        }

        public int DeletionThreshold
        {
            get { return deletionThreshold; }
            set
            {
                if (value >= 0)
                    deletionThreshold = value;
                (population as XCSClassifierSet).DeletionTreshold = deletionThreshold;
            }
        }

        public int SubsumptionThreshold
        {
            get { return subsumptionThreshold; }
            set { if (value >= 0) subsumptionThreshold = value; }
        }

        public bool GASubsumtion
        {
            get { return gaSubsumption; }
            set { gaSubsumption = value; }
        }

        public bool ActSetSubsumtion
        {
            get { return actSetSubsumption; }
            set { actSetSubsumption = value; }
        }

        public bool GradientDescent
        {
            get { return gradientDescent; }
            set { gradientDescent = value; }
        }

        public bool DeletionVote
        {
            get { return deletionVote; }
            set
            {
                deletionVote = value;
                (population as XCSClassifierSet).DelVote = deletionVote;
            }
        }

        public double ExplorProbability
        {
            get { return explorProbability; }
            set { if (value >= 0.0 && value < 1.0) explorProbability = value; }
        }

        public CFSWork Work
        {
            get { return work; }
            set { work = value; }
        }

        public int CoveringFactor
        {
            get { return coveringFactor; }
            // 2^actionSize is the number of distinct actions, so AvailableAction can always supply
            // this many and the covering loop ends; actionSize 2 allows 1 to 4.
            set { if (value >= 1 && value <= Math.Pow(2, actionSize)) coveringFactor = value; }
        }
        
        public Selection Selection
        {
            get { return selection; }
            set { selection = value; }
        }

        public Elimination Elimination
        {
            get { return elimination; }
            set { elimination = value; }
        }

        public double TournamentProportion
        {
            get { return tourProportion; }
            set { if (value > 0.0 && value <= 1.0) tourProportion = value; }
        }

        public ActionSelection ActSelection
        {
            get { return actSelection; }
            set { actSelection = value; }
        }

        // konstruktor
        public XCSClassifierSystem(int populationLimit, int conditionSize, int actionSize)
        {
            // Any zero or negative size throws before any set is created.
            if (!(populationLimit > 0 && conditionSize > 0 && actionSize > 0))
                throw new ArgumentOutOfRangeException("Arguments values must be greater then 0!");

            // Only the population is given the size limit.
            population = new XCSClassifierSet(populationLimit);
            matchSet = new XCSClassifierSet();
            actionSet = new XCSClassifierSet();
            prevActSet = new XCSClassifierSet();

            predictionArray = new PredictionArray();

            this.populationLimit = populationLimit;
            this.conditionSize = conditionSize;
            this.actionSize = actionSize;

            logLastGAInvocation = "";
            logCurrentState = "";
            logLastState = "";
            logLastMS = "";
            logLastAS = "";
            logLastPAS = "";
            logLastPA = "";
            
            InitializeParameters();
        }

        public override BitArray DetermineAction(BitArray state)
        {
            // Conditions are compared bit for bit, so the state must have exactly conditionSize
            // bits.
            if(state.Count != conditionSize)
                throw new ArgumentOutOfRangeException("State is not same size as condition!");

            LogState(state);          
            // EmptySets must run first to archive the last action set before the match set is
            // rebuilt; the prediction array needs the match set, and the action choice needs the
            // array.
            EmptySets();
            SetMatchSet(state);
            SetPredictionArray();
            Action a = SetActionSet();

            return a.ToBitArray();
        }

        private void LogState(BitArray state)
        {           
            logCurrentState = "";

            // Writes bits in index order; bits true, false, true give "101".
            foreach (bool bit in state)
                logCurrentState += bit ? "1" : "0";
        }
            
        protected override void EmptySets()
        {
            // Classifiers are copied rather than swapping references, so clearing actionSet below
            // does not also empty prevActSet.
            prevActSet.Clear();
            foreach (XCSClassifier c in actionSet)
                prevActSet.Insert(c);
            matchSet.Clear();
            predictionArray.Clear();
            actionSet.Clear();
            // Counts steps and Reset calls; covering stamps and GA timing are measured against it.
            systemTime++;
        }

        protected override void SetMatchSet(BitArray state)
        {
            // Holds each distinct action of the matching classifiers once.
            ArrayList availableActions = new ArrayList();
            foreach (XCSClassifier c in population)
                if (c.ConditionMatch(state))
                {
                    matchSet.Insert(c);
                    if (!availableActions.Contains(c.GetAction())) availableActions.Add(c.GetAction());
                }

            // Covering happens even in Exploits mode, so there is always an action to choose.
            if (matchSet.Count == 0)
                Cover(state, availableActions);

            if (work != CFSWork.Exploits)
            {
                // Each Cover call adds one unused action until all are listed, and CoveringFactor
                // never exceeds that count, so the loop ends.
                while (availableActions.Count < coveringFactor)
                    Cover(state, availableActions);
            }
        }

        private void Cover(BitArray state, ArrayList actions)
        {
            // Each mask bit is set with probability wldCrdProbability; the condition is built from
            // the state and this mask.
            BitArray wldCrd = new BitArray(state.Count, false);
            Action coveredAction;

            // When every action is already listed, nothing is created and actions does not grow.
            if ((coveredAction = AvailableAction(actions)) == null)
                return;

            for (int i = 0; i < wldCrd.Count; i++)
                if (rand.NextDouble() < wldCrdProbability)
                    wldCrd[i] = true;
            XCSClassifier coveringClassifier = new XCSClassifier(new Condition(state, wldCrd), coveredAction, initialPayoff, initialError, initialFitness);
            coveringClassifier.TimeStamp = systemTime;
            
            // One classifier is deleted before the new one goes in. If its last copy left the
            // population, it is dropped from the match set and prevActSet too; actionSet is empty
            // at this point, so it is not touched.
            switch (elimination)
            {
                case Elimination.Tournament:
                    XCSClassifier old = population.Delete(tourProportion) as XCSClassifier;
                    if (old != null && old.Numerosity == 1 && !population.Contains(old))
                    {
                        matchSet.Remove(old);
                        prevActSet.Remove(old);
                    }
                    break;
                default:
                    XCSClassifier removed = population.Delete() as XCSClassifier;
                    if (removed != null && removed.Numerosity == 1 && !population.Contains(removed))
                    {
                        matchSet.Remove(removed);
                        prevActSet.Remove(removed);
                    }
                    break;
            }

            population.Insert(coveringClassifier);
            
            // The guard keeps the match set from holding the covering classifier twice.
            if (!matchSet.Contains(coveringClassifier))
                matchSet.Insert(coveringClassifier);
            
            matchSet.RefreshCounter();
            prevActSet.RefreshCounter();

            // Listing the new action lets the covering loop in SetMatchSet see progress.
            actions.Add(coveredAction);
        }

        /// <summary>
        /// Returns a random action that is not in the list, or null when the list holds all
        /// 1 &lt;&lt; actionSize actions. It starts from a random action and fixes it bit by bit:
        /// a bit is flipped when the listed actions that share the bits chosen so far already
        /// fill every action with its current value (2 for bit 0 of a 2-bit action, then 1), and
        /// only those that share it are kept for the next bit.
        /// </summary>
        private Action AvailableAction(ArrayList actions)
        {
            BitArray nonMatchAction = new BitArray(actionSize, false);
            for (int i = 0; i < nonMatchAction.Count; i++)
                nonMatchAction[i] = rand.NextDouble() < 0.5;

            // The copy lets the loop narrow its list without changing the caller's.
            ArrayList avActions = new ArrayList();
            foreach (Action a in actions)
                avActions.Add(a);

            int possibleActions = 1 << actionSize;
            if (possibleActions <= actions.Count)
                return null;

            for (int i = 0; i < actionSize; i++)
            {
                // After halving, possibleActions is how many actions share bits 0..i with the
                // candidate.
                possibleActions >>= 1;
                int zeros = 0, ones = 0;
                foreach (Action a in avActions)
                {
                    BitArray act = a.ToBitArray();
                    if (act[i])
                        ones++;
                    else
                        zeros++;
                }

                // Example with actions written as (bit0, bit1): the list holds (0,0) and (0,1),
                // and the start is (0,1). At i=0 the limit is 2 and zeros=2, so bit0 becomes 1 and
                // no listed action shares it. At i=1 the limit is 1 and both counts are 0, so the
                // result is (1,1).
                if (nonMatchAction[i] && ones >= possibleActions)
                    nonMatchAction[i] = false;
                else if (!nonMatchAction[i] && zeros >= possibleActions)
                    nonMatchAction[i] = true;

                ArrayList sharing = new ArrayList();
                foreach (Action a in avActions)
                    if (a.ToBitArray()[i] == nonMatchAction[i]) sharing.Add(a);
                avActions = sharing;
            }

            return new Action(nonMatchAction);
        }

        private void SetPredictionArray()
        {
            foreach (XCSClassifier c in matchSet)
                predictionArray.Include(c);
        }

        protected override Action SetActionSet()
        {
            Action act;

            // actSelection is consulted only in Normal work.
            if (work == CFSWork.Normal)
            {
                switch(actSelection)
                {
                    case ActionSelection.e_Greedy:
                        act = predictionArray.SelectGreedy(explorProbability);
                        break;
                    default:
                        act = predictionArray.Select();
                        break;
                }                
            }
            else
            {
                if (work == CFSWork.Exploits)
                    act = predictionArray.BestAction();
                else
                    act = predictionArray.SelectGreedy(0.5);
            }

            // The action set is every match set classifier that advocates the chosen action.
            foreach (XCSClassifier c in matchSet)                    
                if (c.ActionEquals(act))
                    actionSet.Insert(c);

            return act;
        }

        public override void ReceiveReward(double reward)
        {
            ClassifierEvaluation(reward);

            // Example: systemTime 100 and a mean stamp of 70.4 rounding to 70 give 30 > 25, so the
            // GA runs; it never runs in Exploits mode or on an empty set.
            if(prevActSet.Count != 0 && work != CFSWork.Exploits && systemTime - Math.Round((prevActSet as XCSClassifierSet).AvgClassifierTime()) > gaThreshold)
                GeneticAlgorithm();

            // Snapshots are taken after evaluation and GA, so they show the sets as this step
            // leaves them.
            logLastMS = matchSet.ToString();
            logLastAS = actionSet.ToString();
            logLastPAS = prevActSet.ToString();
            logLastPA = predictionArray.ToString();
            logLastState = logCurrentState;
        }

        protected override void ClassifierEvaluation(double reward)
        {
            // Target for the previous action set: with prevReward 0, MaxPayoff 100 and gamma 0.71,
            // payoff is 71.
            double payoff = prevReward + gamma * predictionArray.MaxPayoff();
            // k is indexed by j in enumeration order, so both loops below must visit prevActSet in
            // the same order.
            double[] k = new double[prevActSet.CountMacro];

            int j = 0;
            double sumFit = 0.0;
            // Taken once, so every gradient share in this loop uses the same denominator.
            double actSetTotFit = (prevActSet as XCSClassifierSet).TotalFitness();
            foreach (XCSClassifier c in prevActSet)
            {
                c.Experience++;
                // With beta 0.2, experiences 1 to 4 use a running average and later ones the fixed
                // rate; at Experience 1 the error becomes exactly |payoff - Payoff|.
                if (c.Experience < 1.0 / beta)
                {
                    // Error is updated before payoff, so it measures the old prediction.
                    c.Error += (Math.Abs(payoff - c.Payoff) - c.Error) / c.Experience;
                    if (gradientDescent)                        
                        c.Payoff += (payoff - c.Payoff) / c.Experience * (c.Fitness * c.Numerosity / actSetTotFit);
                    else
                        c.Payoff += (payoff - c.Payoff) / c.Experience;
                    c.ActSetSize += (prevActSet.Count - c.ActSetSize) / c.Experience;
                }
                else
                {
                    c.Error += beta * (Math.Abs(payoff - c.Payoff) - c.Error);
                    if (gradientDescent)                         
                        c.Payoff += beta * (payoff - c.Payoff) * (c.Fitness * c.Numerosity / actSetTotFit);
                    else
                        c.Payoff += beta * (payoff - c.Payoff);
                    c.ActSetSize += beta * (prevActSet.Count - c.ActSetSize);
                }
                // Example: error 20, epsilon0 10, alpha 0.1 and ni 5 give 0.1 * 2^-5 = 0.003125.
                if (c.Error < epsilon0)
                    k[j] = 1.0;
                else
                    k[j] = alpha * Math.Pow(c.Error / epsilon0, -1.0 * ni);
                sumFit += k[j] * c.Numerosity;
                j++;
            }

            j = 0;
            foreach (XCSClassifier c in prevActSet)
            {
                // Fitness moves by beta toward the classifier's numerosity-weighted share of the
                // set's total accuracy.
                c.Fitness += beta * (k[j] * c.Numerosity / sumFit - c.Fitness);
                j++;
            }
            if (actSetSubsumption)
                SubsumeAS();
            // Stored last because the payoff above had to use the previous reward.
            prevReward = reward;
        }

        protected override void GeneticAlgorithm()
        {
            double setError = 0.0;
            foreach(XCSClassifier c in prevActSet)
            {
                // Restamping the whole set restarts the GA interval measured in ReceiveReward;
                // setError is the sum, not the mean, of the set's errors.
                c.TimeStamp = systemTime;
                setError += c.Error;
            }
            XCSClassifier parent1, parent2;
            // The two parents are picked independently, so both may be the same classifier.
            switch (selection)
            {
                case Selection.Tournament:
                    parent1 = prevActSet.Select(tourProportion) as XCSClassifier;
                    parent2 = prevActSet.Select(tourProportion) as XCSClassifier;
                    break;
                case Selection.e_Greedy:
                    parent1 = prevActSet.SelectGreedy(explorProbability) as XCSClassifier;
                    parent2 = prevActSet.SelectGreedy(explorProbability) as XCSClassifier;
                    break;
                default:
                    parent1 = prevActSet.Select() as XCSClassifier;
                    parent2 = prevActSet.Select() as XCSClassifier;
                    break;
            }

            XCSClassifier ch1 = parent1.Clone() as XCSClassifier, ch2 = parent2.Clone() as XCSClassifier;
            // The children's error starts at the summed error of the set, and their counters start
            // fresh.
            ch2.Error = ch1.Error = setError;
            ch2.Numerosity = ch1.Numerosity = 1;
            ch2.Experience = ch1.Experience = 0;
            ch2.ActSetSize = ch1.ActSetSize = 0.0;
            ch2.TimeStamp = ch1.TimeStamp = systemTime;

            // Recombination happens with probability crossoverRate, but both children are always
            // passed to Mutate.
            if (rand.NextDouble() < crossoverRate)
                ch1.Recombine(ch2);
            ch1.Mutate(mutationRate);
            ch2.Mutate(mutationRate);

            // log
            logLastGAInvocation = "";
            // Parent lines end in "! -"; child lines end in "! T" when a parent absorbed the child
            // and "! F" when it was added.
            logLastGAInvocation += parent1.ToString() + "! -" + '\n';
            logLastGAInvocation += parent2.ToString() + "! -" + '\n';

            if (gaSubsumption)
            {
                if (SubsumeGA(parent1, parent2, ch1))
                    logLastGAInvocation += ch1.ToString() + " ! T" + '\n';
                else
                    logLastGAInvocation += ch1.ToString() + " ! F" + '\n';

                if (SubsumeGA(parent1, parent2, ch2))
                    logLastGAInvocation += ch2.ToString() + " ! T" + '\n';
                else
                    logLastGAInvocation += ch2.ToString() + " ! F" + '\n';

                // SubsumeGA raises a parent's numerosity directly, so the population is recounted.
                population.RefreshCounter();
            }
            else
            {
                population.Insert(ch1);
                population.Insert(ch2);
                logLastGAInvocation += ch1.ToString() + " ! F" + '\n';
                logLastGAInvocation += ch2.ToString() + " ! F" + '\n';
            }
            
            XCSClassifier deleted;
            // One deletion is made per child; a last-copy deletion is also stripped from the
            // match, action and previous action sets.
            switch (elimination)
            {
                case Elimination.Tournament:
                    deleted = population.Delete(tourProportion) as XCSClassifier;
                    if (deleted != null && deleted.Numerosity == 1 && !population.Contains(deleted))
                    {
                        matchSet.Remove(deleted);
                        actionSet.Remove(deleted);
                        prevActSet.Remove(deleted);
                    }
                    deleted = population.Delete(tourProportion) as XCSClassifier;
                    if (deleted != null && deleted.Numerosity == 1 && !population.Contains(deleted))
                    {
                        matchSet.Remove(deleted);
                        actionSet.Remove(deleted);
                        prevActSet.Remove(deleted);
                    }
                    break;
                default:
                    deleted = population.Delete() as XCSClassifier;
                    if (deleted != null && deleted.Numerosity == 1 && !population.Contains(deleted))
                    {
                        matchSet.Remove(deleted);
                        actionSet.Remove(deleted);
                        prevActSet.Remove(deleted);
                    }
                    deleted = population.Delete() as XCSClassifier;
                    if (deleted != null && deleted.Numerosity == 1 && !population.Contains(deleted))
                    {
                        matchSet.Remove(deleted);
                        actionSet.Remove(deleted);
                        prevActSet.Remove(deleted);
                    }
                    break;
            }

            // Counts are refreshed after all removals so the sets report their totals correctly.
            matchSet.RefreshCounter();
            actionSet.RefreshCounter();
            prevActSet.RefreshCounter();
        }

        /// <summary>
        /// Checks parent1 first. A parent absorbs the child by gaining one numerosity only with
        /// experience above subsumptionThreshold, error below epsilon0 and a more general rule;
        /// otherwise the child is included in the population. Returns true when it was absorbed.
        /// </summary>
        private bool SubsumeGA(XCSClassifier parent1, XCSClassifier parent2, XCSClassifier child)
        {
            bool result = false;
            if (parent1.Experience > subsumptionThreshold && parent1.Error < epsilon0 && parent1.MoreGeneral(child))
            {
                parent1.Numerosity += 1;
                result = true;
            }
            else if(parent2.Experience > subsumptionThreshold && parent2.Error < epsilon0 && parent2.MoreGeneral(child))
            {
                parent2.Numerosity += 1;                
                result = true;
            }                
            else
                population.Include(child);
            return result;
        }

        private void SubsumeAS()
        {
            XCSClassifier sub = null;

            // sub begins as the first experienced, accurate classifier and is replaced by any
            // later qualifying one that is more general than it.
            foreach (XCSClassifier c in prevActSet)
            {
                if (c.Experience > subsumptionThreshold && c.Error < epsilon0)
                    if (sub == null || c.MoreGeneral(sub))
                        sub = c;
            }

            if (sub != null)
            {
                // Absorbed classifiers are collected first, so no set is changed while prevActSet
                // is being enumerated.
                ArrayList toRemove = new ArrayList();

                foreach (XCSClassifier c in prevActSet)
                    if (sub.MoreGeneral(c))
                    {
                        // The subsumer takes over every copy of the absorbed classifier.
                        sub.Numerosity += c.Numerosity;
                        toRemove.Add(c);
                    }
                foreach (XCSClassifier c in toRemove)
                {
                    prevActSet.RemoveMacro(c);
                    actionSet.RemoveMacro(c);
                    matchSet.RemoveMacro(c);
                    population.RemoveMacro(c);
                }
                    
                prevActSet.RefreshCounter();
                actionSet.RefreshCounter();
                matchSet.RefreshCounter();
                // Recounting follows the macro removals in all four sets.
                population.RefreshCounter();
            }  
        }

        /// <summary>
        /// EmptySets moves the final action set into prevActSet and clears the prediction array.
        /// The evaluation then applies the last reward plus gamma times the cleared array's
        /// MaxPayoff, and stores 0 so the next episode starts without a held reward.
        /// </summary>
        public override void Reset()
        {
            EmptySets();
            ClassifierEvaluation(0.0);

            if (prevActSet.Count != 0 && work != CFSWork.Exploits && systemTime - Math.Round((prevActSet as XCSClassifierSet).AvgClassifierTime()) > gaThreshold)
                GeneticAlgorithm();

            // Leaves no previous action set between episodes, so ToString and the next step see it
            // empty.
            prevActSet.Clear();
        }

        public override string ToString()
        {
            // Lists the population, match set, prediction array, action set and previous action
            // set, in that order, each under a heading.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Rule Set");
            sb.AppendLine();
            sb.AppendLine(population.ToString());
            sb.AppendLine();
            sb.AppendLine("Match Set");
            sb.AppendLine();
            sb.AppendLine(matchSet.ToString());
            sb.AppendLine();
            sb.AppendLine("Prediction Array");
            sb.AppendLine();
            sb.AppendLine(predictionArray.ToString());
            sb.AppendLine();
            sb.AppendLine("Action Set");
            sb.AppendLine();
            sb.AppendLine(actionSet.ToString());
            sb.AppendLine();
            sb.AppendLine("Previous Action Set");
            sb.AppendLine();
            sb.AppendLine(prevActSet.ToString());

            return sb.ToString();
        }

        public string PredArrayToString()
        {
            return predictionArray.ToString();
        }

        public string LogLastGAInvocation
        {
            // Holds the parents and children of the latest GA run; the other logs are captured at
            // the end of each ReceiveReward.
            get { return logLastGAInvocation; }
        }

        public string LogLastState
        {
            // The state of the step whose reward was received last.
            get { return logLastState; }
        }

        public string LogLastMS
        {
            get { return logLastMS; }
        }

        public string LogLastAS
        {
            get { return logLastAS; }
        }

        public string LogLastPAS
        {
            get { return logLastPAS; }
        }

        public string LogLastPA
        {
            get { return logLastPA; }
        }
    }
}
