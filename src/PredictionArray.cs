/*
 * Groups classifiers by action, keeping for each distinct action a fitness-weighted sum of payoffs
 * and the summed weight; their ratio is the action's predicted payoff. Include fills the array one
 * classifier at a time. The select methods then choose an action by roulette over those ratios, at
 * random, greedily or e-greedily, and Clear empties the array for the next step. Every returned
 * action is a copy.
 */
using System;
using System.Collections;

namespace ClassifierSystems
{
    public class PredictionArray
    {
        private static Random rand = new Random();
        // Structure for action predictions
        private class ActionPrediction
        {
            public Action action;
            public double prediction;
            public double fitness;

            public ActionPrediction()
            {
                action = null;
                prediction = 0;
                // Starts at 1 so the value that MaxPayoff starts from divides to 0.
                fitness = 1; // for decreasing
            }
        }

        /// <summary>
        /// Holds one ActionPrediction per distinct action, in order of first inclusion; this order
        /// decides ties and roulette positions.
        /// </summary>
        private ArrayList predictionList;

        public PredictionArray()
        {
            predictionList = new ArrayList();
        }

        /// <summary>
        /// Both sums are weighted by fitness times numerosity, so the ratio is a weighted mean.
        /// Payoff 10, fitness 0.5 and numerosity 2 adds 10 and 1; payoff 20, fitness 0.25 and
        /// numerosity 4 adds 20 and 1; the action then predicts 30 / 2 = 15.
        /// </summary>
        public void Include(XCSClassifier classifier)
        {
            // GetAction returns a copy, so the stored key is not shared with the classifier.
            Action action = classifier.GetAction();

            // inefficient searching
            foreach (ActionPrediction actPred in predictionList)
            {
                if (actPred.action.Equals(action))
                {
                    actPred.prediction += classifier.Payoff * classifier.Fitness * classifier.Numerosity;
                    actPred.fitness += classifier.Fitness * classifier.Numerosity;
                    return; // no need for futher searching
                }
            }

            // if not found - add a new entry
            ActionPrediction newActPred = new ActionPrediction();
            newActPred.action = action;
            newActPred.prediction = classifier.Payoff * classifier.Fitness * classifier.Numerosity;
            newActPred.fitness = classifier.Fitness * classifier.Numerosity;
            predictionList.Add(newActPred);
        }

        /// <summary>
        /// Roulette selection over the predictions. Returns null if the list is empty; when every
        /// prediction is zero the first entry is returned.
        /// </summary>
        public Action Select() // roulette wheel selection
        {
            // The arrow lands in [0, total), and the first entry whose running sum reaches it
            // wins; with ratios 15 and 5, an arrow of 12 picks the first entry and 17 picks the
            // second.
            double arrow = rand.NextDouble() * TotalAvgPayof();
            double sum = 0;

            foreach (ActionPrediction actPred in predictionList)
            {
                sum += actPred.prediction / actPred.fitness;
                if (sum >= arrow) return (Action)actPred.action.Clone();
            }

            return null;
        }

        public Action SelectGreedy(double explorProbability)
        {
            if (explorProbability < 0 || explorProbability >= 1)
                throw new ArgumentOutOfRangeException("Probability must be between 0(inclusive) and 1(exclusive)!");

            if (predictionList.Count == 0) return null;

            // e-greedy selection
            if (rand.NextDouble() < explorProbability)
            {
                // Exploration picks any entry uniformly, ignoring predictions.
                return (Action)((ActionPrediction)predictionList[rand.Next(predictionList.Count)]).action.Clone();
            }

            return BestAction();
        }

        /// <summary>
        /// Expects a non-empty array; unlike SelectGreedy, it has no empty check.
        /// </summary>
        public Action SelectRandom()
        {
            return (Action)((ActionPrediction)predictionList[rand.Next(predictionList.Count)]).action.Clone();
        }

        /// <summary>
        /// The comparison starts from a blank entry worth 0, so an empty array, or one whose ratios
        /// are all 0 or below, yields 0.
        /// </summary>
        public double MaxPayoff()
        {
            ActionPrediction BestActPrediction = new ActionPrediction();

            foreach (ActionPrediction actPred in predictionList)
                if (BestActPrediction.prediction / BestActPrediction.fitness < actPred.prediction / actPred.fitness)
                    BestActPrediction = actPred;
      
            return BestActPrediction.prediction / BestActPrediction.fitness;
            
        }
        /// <summary>
        /// Returns the action with the highest prediction, starting from the first entry, so an
        /// entry is returned also when every prediction is 0. Throws on an empty array.
        /// </summary>
        public Action BestAction()
        {
            ActionPrediction BestActPrediction = (ActionPrediction)predictionList[0];

            // The strict comparison keeps the earliest of equally good entries.
            foreach (ActionPrediction actPred in predictionList)
                if (BestActPrediction.prediction / BestActPrediction.fitness < actPred.prediction / actPred.fitness)
                    BestActPrediction = actPred;

            return (Action)BestActPrediction.action.Clone();
        }

        private double TotalAvgPayof()
        {
            double sum = 0;
            foreach (ActionPrediction actPred in predictionList)
                sum += actPred.prediction / actPred.fitness;

            return sum;
        }

        public void Clear()
        {
            predictionList.Clear();
        }

        public override string ToString()
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder();

            foreach (ActionPrediction actPred in predictionList)
                temp.AppendLine(actPred.action.ToString() + " : " + (actPred.prediction / actPred.fitness).ToString());

            return temp.ToString();
        }
    }
}
