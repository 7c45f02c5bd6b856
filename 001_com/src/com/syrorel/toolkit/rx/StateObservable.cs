/*
 * An empty class with no members and no state.
 */
using UniRx;
using UnityEngine;

namespace com.syrorel.toolkit.rx
{
    public class StateObservable
    {
    }
}
