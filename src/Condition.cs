namespace ClassifierSystems
{
	using System;
	using System.Collections;

	/// <summary>
	/// Implements condition of a classifier.
	/// </summary>
	/// <remarks>
	/// A condition is a defined number of attributes, each of which can has a value 1, 0 or #.
	/// If some of the attributes os a condition has a wildcard (#) value the condition is called a wildcard.
	/// </remarks>
	public class Condition : ICloneable
	{
		/// <summary>
		/// A random number generator.
		/// </summary>
		private static Random rand = new Random();
		
		/// <summary>
		/// A coded condition.
		/// </summary>
		private BitArray condition;
		/// <summary>
		/// Defines if the attribute of the condition is 1, 0 or #.
		/// </summary>
		private BitArray wildcardMask;		
		
		/// <summary>
		/// Gets the number of the attributes. Number of attributes is the conditions size.
		/// </summary>
		public int Size
		{
			get{ return condition.Count; }
		}
		
		/// <summary>
		/// Gets a number of wild cards within a condition.
		/// </summary>
		public int WildCardCount
		{
			get
			{
				int cnt = 0;

				foreach(Boolean b in this.wildcardMask)
					if(b)
						cnt++;

				return cnt;
			}
		}
	
		/// <summary>
		/// Initializes a new instance of the <see cref="Condition"/> class.
		/// </summary>
		/// <param name="size">Size of the condition - number of attributes a condition consists of (must be &gt; 0).</param>
		/// <param name="wldcrdProb">The probability of the attribute being a wildcard (must be &gt;= 0 and &lt;1).</param>
		/// <exception cref="ArgumentOutOfRangeException">Thrown in cases when any of the given parameters is out of range.</exception> 		
		public Condition(int size, double wldcrdProb)
		{
			if(size <= 0)
				throw new ArgumentOutOfRangeException("Size of condition must be greater than 0!");
			if(wldcrdProb < 0 || wldcrdProb >= 1)
				throw new ArgumentOutOfRangeException("Value of wild card probability must be between 0 (inclusive) and 1 (exclusive)!");

			this.condition = new BitArray(size, false);
			this.wildcardMask = new BitArray(size, false);
			
			// random generation of a condition
			for(int i=0; i<size; ++i)
			{
				// Each bit and each wildcard flag is drawn independently. A wildcard position
				// still holds a random bit, which is ignored by Match.
				if(rand.NextDouble() < 0.5)
					this.condition[i] = true;
				if(rand.NextDouble() < wldcrdProb)
					this.wildcardMask[i] = true;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Condition"/> class. Condition is
		/// defined by a given coded condition and wild card mask.
		/// </summary>
		/// <param name="codedCond">Coded condition.</param>
		/// <param name="wldcrdMask">Wild card mask defines which attribute of the coded condition is a wild card.</param>
		/// <exception cref="ArgumentNullException">Thrown in cases when any of the given parameters is null.</exception> 		
		/// <exception cref="ArgumentException">Thrown when the given parameters are uncomaptible.</exception> 		
		public Condition(BitArray codedCond, BitArray wldcrdMask)
		{
			if(codedCond == null || wldcrdMask == null)
				throw new ArgumentNullException("Cannot determine condition from null argument!");
			if(codedCond.Count != wldcrdMask.Count)
				throw new ArgumentException("codedCond and wldcrdMask contain different number of atributes!");
			if(codedCond.Count <= 0)
				throw new ArgumentException("Size of codedCond (wldcrdMask) must be greater than 0!");

			// The bits are copied into new arrays, so the new condition shares no storage with the
			// caller's arrays. Clone relies on this.
			this.condition = new BitArray(codedCond.Count);
			this.wildcardMask = new BitArray(wldcrdMask.Count);

			for(int i=0; i<this.condition.Count; ++i)
			{
				this.condition[i] = codedCond[i];
				this.wildcardMask[i] = wldcrdMask[i];
			}
		}
		
		/// <summary>
		/// Mutates the condition with given probability.
		/// </summary>
		/// <param name="pm">Mutation probability (must be &gt;= 0 and &lt;1).</param>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when the given parameter is out of range.</exception> 		
		public void Mutate(double pm)
		{
			if(pm < 0 || pm >= 1)
				throw new ArgumentOutOfRangeException("Value of mutation rate must be between 0(inclusive) and 1(exclusive)!");

			for(int i=0; i<this.Size; ++i)
			{
				if(rand.NextDouble() < pm)
				{
					// A wildcard position becomes a fixed random bit. A fixed position has its bit
					// flipped and becomes a wildcard with probability 0.5.
					this.condition[i] = ((this.wildcardMask[i]) ? rand.NextDouble() < 0.5 : !this.condition[i]);
					// This uses the mask value from before the change, since the line above only
					// reads it.
					this.wildcardMask[i] = ((this.wildcardMask[i]) ? !this.wildcardMask[i] : (rand.NextDouble() < 0.5));
				}
			}
		}

		/// <summary>
		/// Recombines the conditions using one point crossover.
		/// </summary>
		/// <param name="cond">Condition with which the condition is recombined.</param>
		/// <exception cref="ArgumentNullException">Thrown when argument is null.</exception> 		
		public void Recombine(Condition cond)
		{			
			if(cond == null)
				throw new ArgumentNullException("Cannot recombine with null!");
			if(this.Size != cond.Size)
				throw new ArgumentException("Argument is not compatible for recombination!");

			// The crossover point is in 1..Size-1, so each side keeps at least one position. With
			// Size 1, Next(0) returns 0 and cp is 1, which makes the exchange empty.
			int cp = rand.Next(this.Size-1) + 1;

			for(int i = cp; i < this.Size; ++i)
			{
				// Flipping both bits only where they differ swaps the tails in place, so both
				// conditions are changed.
				if(this.condition[i] != cond.condition[i])
				{
					this.condition[i] = !this.condition[i];
					cond.condition[i] = !cond.condition[i];
				}
				if(this.wildcardMask[i] != cond.wildcardMask[i])
				{
					this.wildcardMask[i] = !this.wildcardMask[i];
					cond.wildcardMask[i] = !cond.wildcardMask[i];
				}
			}
		}

		/// <summary>
		/// One point crossover of given conditions.
		/// </summary>
		/// <param name="parent1">Condition to be crosovered.</param>
		/// <param name="parent2">Condition to be crosovered.</param>
		/// <returns>A new condition - recombination result.</returns>
		public static Condition operator +(Condition parent1, Condition parent2)
		{			
			if(parent1 == null || parent2 == null)
				throw new ArgumentNullException("Cannot recombine with null!");
			if(parent1.Size != parent2.Size)
				throw new ArgumentException("Arguments are not compatible for recombination!");
			
			BitArray newCondition = new BitArray(parent1.Size, false);
			BitArray newWildMask = new BitArray(parent1.Size, false);
			// Same crossover range as Recombine: the head comes from parent1 and the tail from
			// parent2. Neither parent is modified.
			int cp = rand.Next(parent1.Size-1) + 1;

			for(int i=0; i < cp; ++i)
			{
				newCondition[i] = parent1.condition[i];
				newWildMask[i] = parent1.wildcardMask[i];
			}
			for(int i = cp; i<parent1.Size; ++i)
			{
				newCondition[i] = parent2.condition[i];
				newWildMask[i] = parent2.wildcardMask[i];

			}

			return new Condition(newCondition, newWildMask);
		}

		/// <summary>
		/// Swaps the conditions data stored in any of the fields('condition' and 'wildcardMask' fields).
		/// </summary>
		/// <param name="cond">Condition with which condition is swapped.</param>
		/// <exception cref="ArgumentNullException">Thrown when the argument is null.</exception> 		
		public void Swap(Condition cond)
		{
			if(cond == null)
				throw new ArgumentNullException("Cannot swap with null!");
			if(this.Size != cond.Size)
				throw new ArgumentException("Argument is not compatible for recombination: different size!");

			BitArray tmp;
			BitArray tmpMask;

			// The array references are exchanged rather than copied, so each object afterwards
			// owns the other's storage.
			tmp = cond.condition;
			tmpMask = cond.wildcardMask;
			cond.condition = condition;
			cond.wildcardMask  = wildcardMask;
			condition = tmp;
			wildcardMask = tmpMask;
		}
		
		/// <summary>
		/// Checks if the condition is satisfied by the given state.
		/// </summary>
		/// <param name="state">An environmental state the condition is matched with.</param>
		/// <returns>True if the condition is satisfied by the given state otherwise it returns false.</returns>
		public bool Match(BitArray state)
		{
			// A null state or a state of a different length never matches. It does not throw.
			if(state == null || state.Count != Size)
				return false;

			for(int i=0; i<this.Size; ++i)
				if(!(state[i] == condition[i] || wildcardMask[i]))
					return false;

			return true;
		}
		
		/// <summary>
		/// Checks if the given condition is more general than current one.
		/// A condition is more general than the other condition if it has more wild cards than the other
		/// and every attribute that is not a wild card matches the other condition's attribute.
		/// </summary>
		/// <param name="cond">A condition to be compared with.</param>
		/// <returns>True if the condition is more general than a given one;
		/// otherwise false.</returns>
		public bool MoreGeneral(Condition cond)
		{
			if(cond == null)
				throw new ArgumentNullException("Cannot recombine with null!");
			if(this.Size != cond.Size)
				throw new ArgumentException("Argument is not compatible for comparison!");

			// Strictly more wildcards are required, so two equal conditions are never more general
			// than each other.
			if(WildCardCount <= cond.WildCardCount)
				return false;

			for(int i=0; i<this.Size; ++i)
				if(!(wildcardMask[i] || (!cond.wildcardMask[i] && condition[i] == cond.condition[i])))
					return false;

			return true;
		}

		/// <summary>
		/// Creates a new condition with the same characteristics as the current one.
		/// </summary>
		/// <returns>A new condition if same chatracteristics as the current one.</returns>
		public object Clone()
		{
			return new Condition(condition, wildcardMask);
		}
		
		/// <summary>
		/// Gets the hash code of a condition.
		/// </summary>
		/// <returns>The hash code of a condition.</returns>
		public override int GetHashCode()
		{
			// Hashes each position as Equals compares it: a wildcard, or the bit it fixes. Bits
			// under a wildcard are left out, so equal conditions hash alike.
			int hash = this.Size;
			for(int i=0; i<this.Size; ++i)
				hash = hash * 31 + (this.wildcardMask[i] ? 2 : (this.condition[i] ? 1 : 0));
			return hash;
		}
		
		/// <summary>
		/// Checks if the current condition is equal to a given one by checking
		/// every attribute of conditions and according wild mask attribute. 
		/// </summary>
		/// <param name="obj">An oject to be compared with.</param>
		/// <returns>True if the condition is equal to a given one;
		/// otherwise false.</returns>
		public override bool Equals(object obj)
		{
			if(obj is Condition)
			{
				Condition cnd = (Condition)obj;
				
				if(cnd.Size != this.Size)
					return false;

				for(int i=0; i<this.Size; ++i)
				{
					// Masks must match exactly. Bits are compared only where this condition has no
					// wildcard, so bits hidden under a wildcard are ignored.
					if(!(((this.condition[i] == cnd.condition[i]) || this.wildcardMask[i]) && this.wildcardMask[i] == cnd.wildcardMask[i]))
						return false;
				}

				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Returns a string representation of a condition. A condition is represented with a string of '1', '0' and '#'
		/// where an attribute which is not a wild card (mask is false) is represented with '1' or '0' depending on 'condition' attribute;
		/// otherwise it's represented with '#'.
		/// </summary>
		/// <returns>A string representation of a condition.</returns>
		public override string ToString()
		{
			string tmp = "";

			for(int i=0; i<this.Size; ++i)
			{
				if(this.wildcardMask[i])
					tmp += "#";
				else tmp += (this.condition[i]) ? "1" : "0";
			}

			return tmp;
		}
	}
}
