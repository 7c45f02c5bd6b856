/*
 * Declares two exception types: one for a lost connection, with the usual set of constructors
 * including the serialization one, and a sealed one for version errors, whose ErrorType field
 * tells an unknown version from one that is too old.
 */
using System;
using DG.Tweening;
using UnityEngine;

using com.syrorel.log4unity;
using JetBrains.Annotations;
using log4net;
using Semver;
using com.game.pixelmap;
using Cysharp.Threading.Tasks;

namespace DefaultNamespace
{
        public class LostConnectingException : Exception
        {
                public LostConnectingException(){}


                protected LostConnectingException([NotNull] System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context){}

                public LostConnectingException(string message) : base(message){}

                public LostConnectingException(string message, Exception innerException) : base(message, innerException){}
        }

        public sealed class VersionException : Exception
        {
                public enum ErrorTypeEnum
                {
                        UnknownVersion,
                        VersonTooOld
                }
                /// <summary>
                /// Stays at its default, UnknownVersion, unless set after construction.
                /// </summary>
                public ErrorTypeEnum ErrorType;
        }
}
