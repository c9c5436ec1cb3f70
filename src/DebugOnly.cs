/*
 * Marks fields and properties; derived overrides do not inherit the mark.
 */
using System;
using UnityEngine;

[AttributeUsage(
    AttributeTargets.Field | AttributeTargets.Property,
    Inherited = false)
]
public class DebugOnly : Attribute {}
