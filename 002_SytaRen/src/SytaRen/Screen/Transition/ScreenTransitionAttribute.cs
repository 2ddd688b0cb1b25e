/*
 * An attribute type with no members, so it carries no data.
 */
using System;

using UnityEngine;

using SytaRen.Screen.Controller;


namespace SytaRen.Screen.Transition
{
    public class ScreenTransitionAttribute : Attribute
    {
    }
}
