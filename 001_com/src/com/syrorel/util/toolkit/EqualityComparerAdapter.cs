/*
 * Builds an EqualityComparer<T> from two delegates: Equals forwards to the equality delegate and
 * GetHashCode forwards to the hash delegate. Both delegates are null-checked at construction.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace com.syrorel.util.toolkit
{
    /// <summary>
    /// 将委托转为 EqualityComparer
    /// </summary>
    public class EqualityComparerAdapter<T> : EqualityComparer<T>
    {
        private Func<T, T, bool> EqualsComparer;
        private Func<T, int> HashCodeGetter;


        /// <summary>
        /// The delegates must agree: values the equality delegate calls equal need equal hashes, or
        /// hash-based collections will fail to match them.
        /// </summary>
        public EqualityComparerAdapter([NotNullAttribute] Func<T, int> hashCodeGetter, [NotNullAttribute] Func<T, T, bool> equalsComparer)
        {
            HashCodeGetter = hashCodeGetter ?? throw new ArgumentNullException("hashCodeGetter");
            EqualsComparer = equalsComparer ?? throw new ArgumentNullException("equalsComparer");
        }


        public override bool Equals(T x, T y)
        {
             return EqualsComparer(x, y);
        }

        public override int GetHashCode(T obj)
        {
            return  HashCodeGetter(obj);
        }
    }
}
