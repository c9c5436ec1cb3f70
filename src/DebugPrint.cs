/*
 * Logs a transform and all its descendants as an indented text tree in a single Debug.Log call,
 * built depth-first by a recursive helper.
 */
using System.Text;
using UnityEngine;

/// <summary>
/// Utility class for printing current Hierarchy state to console.
/// </summary>
 public static class DebugPrint
 {
     public static void PrintHierarchy(Transform transform, string ignoreNameStartWith = "")
     {
         StringBuilder sb = new StringBuilder();
         BuildHierarchyString(transform, ref sb, ignoreNameStartWith);
         Debug.Log(sb.ToString());
     }

     static void BuildHierarchyString(Transform transform, ref StringBuilder builder,
         string ignoreNameStartWith,
         int level = 0)
     {
         // The default empty prefix ignores nothing.
         if (!string.IsNullOrEmpty(ignoreNameStartWith) && transform.name.StartsWith(ignoreNameStartWith))
         {
             // Returning here skips the matching transform together with its whole subtree.
             return;
         }
         
         // Four spaces per level plus a "+-- " marker below the root; root A with child B gives
         // "A" then "    +-- B".
         for (int i = 0; i < level; i++)
             builder.Append("    ");

         if (level > 0)
             builder.Append("+-- ");

         builder.Append(transform.name + "\n");
         level++;

         for (int c = 0; c < transform.childCount; c++)
             BuildHierarchyString(transform.GetChild(c), ref builder, ignoreNameStartWith, level);
     }
 }
