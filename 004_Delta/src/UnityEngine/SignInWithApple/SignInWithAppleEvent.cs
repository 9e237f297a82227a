/*
 * Serializable UnityEvent carrying CallbackArgs, so listeners can be assigned in the Inspector.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEditor;
using UnityEngine.SignInWithApple;
using UnityEngine.Events;

namespace UnityEngine.SignInWithApple
{
    [Serializable]
    public class SignInWithAppleEvent : UnityEvent<CallbackArgs> { }
}
