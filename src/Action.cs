/*
 * Holds a fixed-length bit string used as a classifier's action, together with the genetic
 * operators applied to it: per-bit mutation, one-point crossover (either in place between two
 * actions or into a new offspring), and a whole-array swap. The constructor, ToBitArray and Clone
 * all copy bits in or out, so callers never share the internal BitArray; only Swap moves arrays
 * between instances. Equality and hashing both work on bit values, so actions compare and group by
 * content.
 */
using System;
using System.Collections;

namespace ClassifierSystems
{
    public class Action : ICloneable
    {
        /// <summary>
        /// Shared by all instances, so every random bit, mutation and crossover point draws from
        /// one sequence.
        /// </summary>
        private static Random rand = new Random();
        private BitArray action;

        public int Size { get { return action.Count; } }

        public Action(int size)
        {
            if (size <= 0) throw new ArgumentOutOfRangeException("Size of action must be greater than 0!");

            action = new BitArray(size, false);
            // Each bit is set independently with probability 0.5, so every bit string of this
            // length is equally likely.
            for (int i = 0; i < size; i++)
                if (rand.NextDouble() < 0.5) action[i] = true;
        }
        public Action(BitArray codedAct)
        {
            if (codedAct == null)
            throw new ArgumentNullException("Cannot determine action from null argument!");

            if (codedAct.Count <= 0)
                throw new ArgumentOutOfRangeException("Size of action must be greater than 0!");

            action = new BitArray(codedAct.Count);
            for (int i = 0; i < action.Count; i++ )
                action[i] = codedAct[i];

        }
        public void Mutate(double pm)
        {
            if (pm < 0 || pm >= 1)
                throw new ArgumentOutOfRangeException("Value of mutation rate must be between 0(inclusive) and 1(exclusive)!");

            // Each bit flips independently with probability pm; with pm 0 nothing changes.
            for (int i = 0; i < Size; i++)
                action[i] = (rand.NextDouble() < pm) ? !action[i] : action[i];
        }
        public void Recombine(Action act)
        {
            if (act == null)
                throw new ArgumentNullException("Cannot recombine with null!");

            if (Size != act.Size)
                throw new ArgumentException("Argument is not compatible for recombination!");

            // rand.Next(Size - 1) gives 0..Size-2, so crossPoint falls in 1..Size-1 and each side
            // keeps at least its first bit; for Size 1, Next(0) gives 0 and the loop below does
            // nothing.
            int crossPoint = rand.Next(Size - 1) + 1;
            for (int i = crossPoint; i < Size; i++)
            {
                // Flipping both bits only where they differ exchanges the tails of the two actions
                // in place; for example 1100 and 0011 with crossPoint 2 become 1111 and 0000.
                if (action[i] != act.action[i])
                {
                    action[i] = !action[i];
                    act.action[i] = !act.action[i];
                }
            }
        }

        public static Action operator+(Action parent1, Action parent2)
        {
            if (parent1 == null || parent2 == null)
                throw new ArgumentNullException("Cannot recombine with null!");

            if (parent1.Size != parent2.Size)
                throw new ArgumentException("Arguments are not compatible for recombination!");

            // make offspring
            BitArray act = new BitArray(parent1.Size,false);
            // The offspring takes the bits before crossoverPoint from parent1 and the rest from
            // parent2, leaving both parents unchanged; 1100 + 0011 with point 2 gives 1111.
            int crossoverPoint = rand.Next(parent1.Size - 1) + 1;
            for (int i = 0; i < crossoverPoint; i++)
                act[i] = parent1.action[i];

            for (int i = crossoverPoint; i < parent1.Size; i++)
                act[i] = parent2.action[i];

            return new Action(act);
        }

        public void Swap(Action act)
        {
            if (act == null)
                throw new ArgumentNullException("Cannot swap with null!");

            if (Size != act.Size)
                throw new ArgumentException("Argument is not compatible for swaping!");
            // switch the pointers
            BitArray tempPtr = act.action;
            // Only the references move, so the exchange costs the same for any size, and
            // afterwards each action owns the other's former array.
            act.action = this.action;
            this.action = tempPtr;
        }

        public BitArray ToBitArray()
        {
            BitArray act = new BitArray(Size);

            for (int i = 0; i < Size; i++)
                act[i] = action[i];

            return act;
        }

        #region Overriden Methods

        public object Clone()
        {
            return new Action( action );
        }

        /// <summary>
        /// Hashes the bits, as Equals compares them, so equal actions have equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = Size;
            // Starts from the length and folds in each bit, so 101 hashes 3, 94, 2914, 90335; long
            // actions overflow and wrap in the default unchecked context.
            for (int i = 0; i < Size; i++)
                hash = hash * 31 + (action[i] ? 1 : 0);
            return hash;
        }

        public override bool Equals(object obj)
        {
            if (obj is Action)
            {
                Action act = (Action)obj;
                if (act.Size != Size)
                    return false;

                for (int i = 0; i < Size; i++)
                    if (action[i] != act.action[i])
                        return false;

                return true;
            }

            return false;
        }
        
        public override string ToString()
        {
            string str = "";

            // Bit 0 is written first, so the string reads in index order.
            foreach (bool locus in action)
                str += (locus) ? "1" : "0";

            return str;
        }

        #endregion

    }
}
