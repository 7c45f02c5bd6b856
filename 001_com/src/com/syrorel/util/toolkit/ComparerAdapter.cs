/*
 * Turns a Func<T,T,int> delegate into a Comparer<T>, so every Compare call returns whatever the
 * delegate returns. A null delegate is rejected in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;


namespace com.syrorel.util.toolkit
{
    public class ComparerAdapter<T> : Comparer<T>
    {
        [NotNullAttribute]
        private Func<T, T, int>  Compartor;

        public ComparerAdapter([NotNullAttribute] Func<T, T, int> compartor)
        {
            Compartor = compartor ?? throw new ArgumentNullException("compartor");
        }

        public override int Compare(T x, T y)
        {
            return Compartor(x, y);
        }
    }
}
