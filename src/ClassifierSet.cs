namespace ClassifierSystems
{
	using System;
	using System.Collections;
	using System.Text;
	
	/// <summary>
	/// Represents a classfier set. A classifier set is a number of classifiers of which each one has
	/// the same action and unique condition-action pair.
	/// </summary>
	public abstract class ClassifierSet : IEnumerable
	{
		#region fields
		/// <summary>
		/// A random number generator.
		/// </summary>
		protected static Random rand = new Random();

		/// <summary>
		/// A set of classifiers.
		/// </summary>
		protected ArrayList classifierSet;
		
		/// <summary>
		/// The number of classifiers within the set counting their numerosities (sum of numerosities).
		/// </summary>
		protected int currentSize;
		
		/// <summary>
		/// A deletion bound.
		/// </summary>
		protected int deletionBound;
		#endregion

		#region public properties
		
		/// <summary>
		/// Gets the number of classifiers within the set counting their numerosity. (sum of numerosities).
		/// </summary>
		public int Count
		{
			get{ return currentSize; }
		}

		/// <summary>
		/// Gets the number of macro classifiers within the set.
		/// </summary>
		public int CountMacro
		{
			// This counts distinct entries, while Count sums numerosities. For example, one entry
			// with numerosity 4 gives CountMacro 1 and Count 4.
			get{ return classifierSet.Count; }
		}
		
		public int ActionCount
		{
			get{ return NumberOfActions(); }
		}

		/// <summary>
		/// Gets sets deletion bound.
		/// </summary>
		public int DeletionBound
		{
			get{ return deletionBound; }
			// Negative values are silently ignored, so the bound stays non-negative.
			set{ if(value >= 0) deletionBound = value; }
		}
		#endregion
		
		#region abstract methods
		/// <summary>
		/// Includes classifier into the classifier set. 
		/// </summary>
		/// <param name="classifier">A classifier to be included.</param>
		public abstract void Include(Classifier classifier);

		/// <summary>
		/// Selects a member of a set according to roullete wheel selection
		/// where the probability of selection is proportional to fitness of the member.
		/// </summary>
		/// <returns>A classifier chosen according to roullete wheel selection.</returns>
		protected abstract Classifier RoulleteWheelSelection();
		
		/// <summary>
		/// Selects a member of a set using classifier set specific tournament selection procedure.
		/// </summary>
		/// <param name="tourProportion">Measure of how much do the classifiers in small sample of them differ.
		/// The smaller the tourProportion the bigger the difference.</param>
		/// <returns>A classifier chosen according to tournament selection</returns>
		protected abstract Classifier TournamentSelection(double tourProportion);
	
		/// <summary>
		/// Eliminates a member of a set according to roullete wheel eliminatio procedure
		/// where the probability of elimination is proportional to reverse fitness of the member.
		/// </summary>
		/// <returns>An eliminated classifier chosen according to roullete wheel elimination.</returns>
		protected abstract Classifier RoulleteWheelElimination();
		
		/// <summary>
		/// Eliminates a member of a set according tournament elimination procedure.
		/// </summary>
		/// <param name="tourProportion">Measure of how much do the classifiers in small sample of them differ.
		/// The smaller the tourProportion the bigger the difference.</param>
		/// <returns>An elimnated classifier chosen according to tournament selection</returns>
		protected abstract Classifier TournamentElimanation(double tourProportion);
		
		/// <summary>
		/// Gets a classifier with the biggest fitness of all in the set.
		/// </summary>
		/// <returns>A classifier with the biggest fitness of all.</returns>
		public abstract Classifier GetFittest();		
		#endregion
		
		#region public methods
		
		/// <summary>
		/// Inserts a classifier into the classifier set. 
		/// If there is a similar classifier within the set it's numerosity increases by 1.
		/// </summary>
		/// <param name="classifier">A classifier to be inserted.</param>
		/// <exception cref="ArgumentNullException">Thrown when the argument is null.</exception>
		public virtual void Insert(Classifier classifier)
		{
			if(classifier == null)
				throw new ArgumentNullException("Cannot insert null!");

			foreach(Classifier clsf in classifierSet)
			{
				// Equality is decided by Classifier.Equals. A match absorbs the whole numerosity
				// of the argument, and the argument object itself is not stored.
				if(clsf.Equals(classifier))
				{
					currentSize += classifier.Numerosity;
					clsf.Numerosity += classifier.Numerosity;
					return;
				}
			}

			// A new entry stores the argument by reference, so later changes to it affect the set.
			classifierSet.Add(classifier);
			currentSize += classifier.Numerosity;
		}

		/// <summary>
		/// Selects a member of a set according to roullete wheel selection
		/// where the probability of selection is proportional to fitness of the member.
		/// </summary>
		/// <returns>A classifier chosen according to roullete wheel selection.</returns>
		public Classifier Select()
		{
			return RoulleteWheelSelection();
		}

		/// <summary>
		/// Selects a member of a set according to tournament selection procedure.
		/// </summary>
		/// <param name="tourProportion">Measure of how much do the classifiers in small sample of them differ.
		/// The smaller the tourProportion the bigger the difference.
		/// Must be greater then 0 and lower than or equal to 1.</param>
		/// <returns>A classifier chosen according to tournament selection</returns>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when tourProportion out of range.</exception>
		public Classifier Select(double tourProportion)
		{
			if(tourProportion <= 0 || tourProportion > 1)
				throw new ArgumentOutOfRangeException("tourProportion must be greater then 0 and lower than or equal to 1!");

			return TournamentSelection(tourProportion);
		}
		
		/// <summary>
		/// Selects the fittest member of a set, or with the given probability
		/// a random member chosen with uniform distribution.
		/// </summary>
		/// <param name="explorProbability">A probability of making random action.</param>
		/// <returns>The fittest classifier or a randomly chosen one.</returns>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when explorProbability out of range.</exception>
		public Classifier SelectGreedy(double explorProbability)
		{
			if(explorProbability < 0 || explorProbability >= 1)
				throw new ArgumentOutOfRangeException("explorProbability must be between 0(inclusive) and 1(exclusive)!");			
			
			if(currentSize == 0)
				return null;

			// Exploration picks a macro entry uniformly, ignoring numerosity. Otherwise the
			// fittest member is returned.
			if(rand.NextDouble() < explorProbability)
				return (Classifier)classifierSet[rand.Next(classifierSet.Count)];
			return GetFittest();
		}

		/// <summary>
		/// Selects a member of a set randomly with uniform distribution
		/// </summary>
		/// <returns>A classifier chosen according with uniform random selection.</returns>
		public Classifier SelectRandom()
		{
			// An empty set makes Next(0) return 0, and indexing position 0 then throws.
			return (Classifier)classifierSet[rand.Next(classifierSet.Count)];
		}

		/// <summary>
		/// Eliminates a member of a set according to roullete wheel elimination procedure
		/// where the probability of elimination is proportional to reverse fitness of the member.
		/// </summary>
		/// <returns>An elimnated classifier chosen according to roullete wheel elimination.</returns>
		public Classifier Eliminate()
		{
			return RoulleteWheelElimination();
		}

		/// <summary>
		/// Eliminates a member of a set according to tournament selection procedure.
		/// </summary>
		/// <param name="tourProportion">Measure of how much do the classifiers in small sample of them differ.
		/// The smaller the tourProportion the bigger the difference.
		/// Must be greater then 0 and lower than or equal to 1.</param>
		/// <returns>An elimnated classifier chosen according to tournament selection</returns>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when tourProportion out of range.</exception>
		public Classifier Eliminate(double tourProportion)
		{
			if(tourProportion <= 0 || tourProportion > 1)
				throw new ArgumentOutOfRangeException("tourProportion must be greater then 0 and lower than or equal to 1!");

			return TournamentElimanation(tourProportion);
		}

		/// <summary>
		/// Deletes a member of a set unless the size of set is smaller than deletionBound.
		/// </summary>
		/// <returns>Null if the size of set is smaller than deletionBound; otherwise the removed classifier.</returns>
		public Classifier Delete()
		{
			// Deletion happens only once the size reaches the bound. With a bound of 0 it always
			// proceeds.
			if(currentSize < deletionBound)
				return null;

			return Eliminate();
		}

		/// <summary>
		/// Deletes a member of a set using tournament selection procedure
		/// unless the size of set is smaller than deletionBound.
		/// </summary>
		/// <param name="tourProportion">Measure of how much do the classifiers in small sample of them differ.
		/// The smaller the tourProportion the bigger the difference.
		/// Must be greater then 0 and lower than or equal to 1.</param>
		/// <returns>Null if the size of set is smaller than deletionBound; otherwise the removed classifier.</returns>
		public Classifier Delete(double tourProportion)
		{
			if(currentSize < deletionBound)
				return null;

			return Eliminate(tourProportion);
		}
				
		/// <summary>
		/// Removes a given classifier from the classifier set lowering its numerosity by one of by
		/// removing it from the classifier set if its numerosity is one.
		/// </summary>
		/// <param name="classifier">A classifier to be removed.</param>
		public virtual void Remove(Classifier classifier)
		{
			// Returning right after the removal keeps the foreach from continuing over the
			// modified list.
			foreach(Classifier clsf in classifierSet)
			{
				if(clsf.Equals(classifier))
				{
					// The last copy removes the whole entry. Otherwise one copy is taken off.
					// Count drops by 1 in both cases.
					if(clsf.Numerosity == 1)
					{
						classifierSet.Remove(clsf);

					}
					else clsf.Numerosity -= 1;
			
					currentSize--;
					return;
				}

			}
		}
		
		/// <summary>
		/// Removes a given classifier from the classifier set, lowering the set's size by its numerosity.
		/// </summary>
		/// <param name="classifier">A classifier to be removed.</param>
		public virtual void RemoveMacro(Classifier classifier)
		{
			foreach(Classifier clsf in classifierSet)
			{
				if(clsf.Equals(classifier))
				{
					// The size is reduced by the stored entry's numerosity, not the argument's.
					currentSize -= clsf.Numerosity; 
					classifierSet.Remove(clsf);
					return;
				}
			}
		}
		
		/// <summary>
		/// Clears the classifier set.
		/// </summary>
		public void Clear()
		{
			this.classifierSet.Clear();
			this.currentSize = 0;
		}
		
		/// <summary>
		/// Determines whether a given classifier is in the classifier set.
		/// </summary>
		/// <param name="classifier">A classifier to be checked for.</param>
		/// <returns>True of the classifier is in the classifier set; otherwise false.</returns>
		public bool Contains(Classifier classifier)
		{
			// ArrayList.Contains uses Equals, so an equal but distinct classifier also counts as
			// contained.
			return this.classifierSet.Contains(classifier);
		}
		
		/// <summary>
		/// Refreshes the number of classifiers within the set counting their numerosities (sum of numerosities) by sumirizing classifiers numerisities.
		/// </summary>
		public void RefreshCounter()
		{
			// Rebuilds the size after numerosities were changed directly on members, bypassing the
			// set.
			currentSize = 0;

			foreach(Classifier clsf in classifierSet)
				currentSize += clsf.Numerosity;
		}

		/// <summary>
		/// Cacluclates the number of different actions within the set.
		/// </summary>
		/// <returns>The number of different actions within the set.</returns>
		private int NumberOfActions()
		{
			// The first entry always introduces one action, and each later entry counts only if no
			// earlier entry has an equal action. This costs O(n²) comparisons.
			int noActions = (classifierSet.Count == 0)? 0 : 1;
						
			for(int i=1;i<classifierSet.Count; ++i)
			{
				Action action = ((Classifier)classifierSet[i]).GetAction();
				int j;

				for(j=0; j<i; ++j)			
				{
					if(action.Equals(((Classifier)classifierSet[j]).GetAction()))
						break;
				}

				if(j == i)
					noActions++;
			}

			return noActions;
		}

		/// <summary>
		/// Gets the enumerator of a classifier set.
		/// </summary>
		/// <returns>The enumerator of a classifier set.</returns>
		public IEnumerator GetEnumerator()
		{
			return new ClsfSetEnumerator(classifierSet);
		}

		/// <summary>
		/// Returns the string representation of a classifier set.
		/// </summary>
		/// <returns>A string representation of a classifier set.</returns>
		public override string ToString()
		{
			StringBuilder tmp = new StringBuilder();

			foreach(Classifier cls in classifierSet)
			{
				tmp.AppendLine(cls.ToString());
			}

			return tmp.ToString();
		}
		#endregion
	}	
}
