namespace ClassifierSystems
{
	using System;
	using System.Collections;

	/// <summary>
	/// Implements a set of ZCS classifiers.
	/// </summary>
	public class ZCSClassifierSet : ClassifierSet
	{
		/// <summary>
		/// Initializes a new instance of the ZCSClassifierSet class.
		/// </summary>
		public ZCSClassifierSet()
		{
			// The default deletion bound of 0 lets Delete always reach elimination, since the size
			// can never be below 0.
			this.classifierSet = new ArrayList();
			this.currentSize = 0;
			this.deletionBound = 0;
		}

		/// <summary>
		/// Initializes a new instance of the ZCSClassifierSet class.
		/// </summary>
		/// <param name="deletionBound">Set's deletion bound.</param>
		public ZCSClassifierSet(int deletionBound)
		{
			this.classifierSet = new ArrayList();
			this.currentSize = 0;
			// A negative bound is clamped to 0, matching the DeletionBound setter, which ignores
			// negative values.
			this.deletionBound = (deletionBound >= 0) ? deletionBound : 0;
		}
		
		/// <summary>
		/// Inserts a classifier into the classifier set. 
		/// If there is a similar classifier within the set it's numerosity increases by 1.
		/// </summary>
		/// <param name="classifier">A classifier to be inserted.</param>
		public override void Insert(Classifier classifier)
		{			
			// The type is checked before the shared Insert so that the strength-based methods
			// below can cast every member to ZCSClassifier.
			if(classifier is ZCSClassifier)
			{
				base.Insert(classifier);
			}
			else
			{
				throw new ArgumentException("Cannot insert different type!");
			}
		}

		/// <summary>
		/// Includes classifier into the classifier set. 
		/// If there is a similar classifier within the set it acts as Insert method.
		/// Differently, it spreads the quality of matching classifiers over it.
		/// </summary>
		/// <param name="classifier">A classifier to be included.</param>
		public override void Include(Classifier classifier)
		{
			if(classifier is ZCSClassifier)
			{
				foreach(ZCSClassifier clsf in classifierSet)
				{
					if(clsf.Equals(classifier))
					{
						// The size grows by the incoming numerosity, not by 1, so Count stays the
						// sum of all numerosities.
						currentSize += classifier.Numerosity;
						// Strength becomes the numerosity-weighted mean and must be computed
						// before Numerosity is updated. For example, strength 10 with numerosity 3
						// and strength 20 with numerosity 1 give (30+20)/4 = 12.5.
						clsf.Strength = (clsf.Strength*clsf.Numerosity + ((ZCSClassifier)classifier).Strength*classifier.Numerosity)/(clsf.Numerosity + classifier.Numerosity);
						clsf.Numerosity += classifier.Numerosity;
						return;
					}
				}
				classifierSet.Add(classifier);
				currentSize += classifier.Numerosity;
			}
			else
			{
				throw new ArgumentException("Cannot insert different type!");
			}
		}

		/// <summary>
		/// Selects a member of a set according to roullete wheel selection
		/// where the probability of selection is proportional to member's fitness.
		/// </summary>
		/// <returns>A classifier chosen according to roullete wheel selection.</returns>
		protected override Classifier RoulleteWheelSelection()
		{			
			double randomFitness;
			double fitness = 0;
			ZCSClassifier classifier;

			// The wheel spans the total of strength times numerosity, so each macro classifier
			// counts once per micro copy. With strengths 2x1 and 6x3, totalling 20, the first is
			// picked for draws up to 2.
			randomFitness = TotalStrength()*rand.NextDouble();			
			foreach(object cls in classifierSet)
			{
				classifier = (ZCSClassifier)cls;
				fitness += classifier.Strength * classifier.Numerosity;
				
				if(randomFitness <= fitness)
					return classifier;
			}
			
			// Reached when the set is empty, or when every strength is zero or negative so that no
			// slice covers the draw.
			return null;
		}

		/// <summary>
		/// Selects a member of a set according tournament selection procedure.
		/// A classifier in a tournament is selected iff a randomly generated number is
		/// smaller than tourProportion and a classifier in question has a biggest fitness in the tournament.
		/// Tournament is repeated until any classifier is chosen.
		/// </summary>
		/// <param name="tourProportion">Measure of how much do the classifiers in small sample of them differ.
		/// The smaller the tourProportion the bigger the difference.
		/// Must be greater then 0 and lower than or equal to 1.</param>
		/// <returns>A classifier chosen according to tournament selection</returns>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when tourProportion out of range.</exception>
		protected override Classifier TournamentSelection(double tourProportion)
		{
			if(tourProportion <= 0 || tourProportion > 1)
				throw new ArgumentOutOfRangeException("tourProportion must be greater then 0 and lower than or equal to 1!");

			if(classifierSet.Count == 0)
				return null;

			ZCSClassifier selected = null;
			double maxFitness;

			// The loop repeats until some copy wins a draw. It only ends when a member has
			// positive strength, so an all-zero-strength set never returns.
			while(selected == null)
			{
				maxFitness = 0;

				foreach(ZCSClassifier clsf in classifierSet)
				{
					// A member joins only if it beats the current best, so later members can
					// replace earlier winners but a weaker one never does. maxFitness is reset
					// each round.
					if(clsf.Strength > maxFitness)
					{				
						// Each micro copy gets its own draw, so a higher numerosity raises the
						// chance of entering.
						for(int i=0; i<clsf.Numerosity; ++i)
						{
							if(rand.NextDouble() < tourProportion)
							{
								selected = clsf;
								maxFitness = clsf.Strength;
								break;
							}
						}
					}
				}
			}

			return selected;
		}
		
		/// <summary>
		/// Eliminates a member of a set according to roullete wheel eliminatio procedure
		/// where the probability of elimination is proportional to member's reverse fitness.
		/// </summary>
		/// <returns>An eliminated classifier chosen according to roullete wheel elimination.</returns>
		protected override Classifier RoulleteWheelElimination()
		{			
			double randomReverseFitness;
			double reverseFitness = 0;
			ZCSClassifier classifier;

			randomReverseFitness = TotalReverseStrength()*rand.NextDouble();			
			foreach(object cls in classifierSet)
			{
				classifier = (ZCSClassifier)cls;
				// Weight is numerosity over strength, so weak and numerous classifiers are more
				// likely to be eliminated. A zero strength gives an infinite weight.
				reverseFitness += classifier.Numerosity/classifier.Strength;
				
				if(randomReverseFitness <= reverseFitness)
				{
					// Only the last copy removes the macro entry. The numerosity is still
					// decremented to 0 on the returned object.
					if(classifier.Numerosity == 1)
						classifierSet.Remove(classifier);
					classifier.Numerosity -= 1;
					currentSize--;
					return classifier;
				}
			}
			
			return null;
		}

		/// <summary>
		/// Eliminates a member of a set according tournament elimination procedure.
		/// A classifier in a tournament is eliminated iff a randomly generated number is
		/// smaller than tourProportion and a classifier in question has a smallest fitness in the tournament.
		/// Tournament is repeated until a classifier is eliminated.
		/// </summary>
		/// <param name="tourProportion">Measure of how much do the classifiers in small sample of them differ.
		/// The smaller the tourProportion the bigger the difference.
		/// Must be greater then 0 and lower than or equal to 1.</param>
		/// <returns>An elimnated classifier chosen according to tournament selection</returns>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when tourProportion out of range.</exception>
		protected override Classifier TournamentElimanation(double tourProportion)
		{
			if(tourProportion <= 0 || tourProportion > 1)
				throw new ArgumentOutOfRangeException("tourProportion must be greater then 0 and lower than or equal to 1!");

			if(classifierSet.Count == 0)
				return null;

			ZCSClassifier eliminated = null;
			double maxFitness;

			while(eliminated == null)
			{
				maxFitness = 0;

				foreach(ZCSClassifier clsf in classifierSet)
				{
					// Mirrors the tournament selection above, but compares reciprocal strength so
					// that the weakest member that enters wins.
					if(1/clsf.Strength > maxFitness)
					{				
						for(int i=0; i<clsf.Numerosity; ++i)
						{
							if(rand.NextDouble() < tourProportion)
							{
								eliminated = clsf;
								maxFitness = 1/clsf.Strength;
								break;
							}
						}
					}
				}
			}

			// Removal is done once after the tournament, because the loop enumerates classifierSet
			// and removing inside it would break the enumeration.
			if(eliminated.Numerosity == 1)
				classifierSet.Remove(eliminated);
			eliminated.Numerosity -= 1;
			currentSize--;

			return eliminated;
		}
		
		/// <summary>
		/// Gets the sum of a sets quallities where every quality is multiplied by a classifier numerosity.
		/// </summary>
		/// <returns>The sum of a sets quallities where every quallity is multiplied by a classifier numerosity.</returns>
		public double TotalStrength()
		{
			double fitness = 0;

			foreach(ZCSClassifier classifier in classifierSet)
			{
				fitness += classifier.Strength * classifier.Numerosity;
			}

			return fitness;
		}

		/// <summary>
		/// Gets the average quality of the set.
		/// </summary>
		/// <returns>The average quality of the set.</returns>
		public double AvgStrength()
		{
			// This guard prevents a division by zero. An empty set reports an average of 0.
			if(currentSize == 0)
				return 0;

			// The average is per micro classifier: the total weighted strength is divided by the
			// summed numerosity.
			return TotalStrength()/currentSize;
		}
		
		/// <summary>
		/// Gets the sum of a set's reverse quallities. Reverse quality is the quality's
		/// reciprocal where every one is multiplied by a classifier numerosity.
		/// </summary>
		/// <returns>The sum of a set's reverse quallities where every quallity is multiplied by a classifier numerosity.</returns>
		private double TotalReverseStrength()
		{
			double reverseFitness = 0;

			foreach(ZCSClassifier classifier in classifierSet)
			{
				reverseFitness += classifier.Numerosity/classifier.Strength;
			}

			return reverseFitness;
		}


		/// <summary>
		/// Gets a classifier with the biggest quality.
		/// </summary>
		/// <returns>A classifier with the biggest quality.</returns>
		public override Classifier GetFittest()
		{
			if(currentSize == 0)
				return null;

			// The scan starts from the first member. On ties, the earliest member with the highest
			// strength is kept.
			ZCSClassifier fittest = (ZCSClassifier)this.classifierSet[0];
			
			foreach(ZCSClassifier cls in classifierSet)
			{
				if(cls.Strength > fittest.Strength)
					fittest = cls;
			}

			return fittest;
		}		
	}
}
