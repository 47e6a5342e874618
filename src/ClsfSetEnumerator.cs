using System;
using System.Collections;

namespace ClassifierSystems
{
    /// <summary>
    /// [Enumerator] For the XCS classifier set.
    /// </summary>
    public class ClsfSetEnumerator : IEnumerator
    {
        ArrayList cfsSet;
        /// <summary>
        /// Starts before the first element; MoveNext must be called before Current is read.
        /// </summary>
        int position = -1;

        /// <summary>
        /// ClassifierSet enum constructor.
        /// </summary>
        /// <param name="cfsSet">Set of classifiers.</param>
        public ClsfSetEnumerator(ArrayList cfsSet)
        {
            this.cfsSet = cfsSet;
        }

        /// <summary>
        /// Implements MoveNext method for classifier set enumerator.
        /// </summary>
        /// <returns>True if next position exists and vice versa.</returns>
        public bool MoveNext()
        {
            position++;
            // Count is read on every call, so items added or removed during enumeration change
            // what is visited.
            return (position < cfsSet.Count);
        }

        /// <summary>
        /// Resets the enumerator to first position.
        /// </summary>
        public void Reset()
        {
            position = -1;
        }

        /// <summary>
        /// Specifies current position of enumerator.
        /// </summary>
        public object Current
        {
            get
            {
                // Reading before the first MoveNext or after it returns false throws an
                // ArgumentOutOfRangeException.
                return cfsSet[position];
            }
        }
    }
}
