/*
 * Reads the IL of a script type to find which components its code asks for and on which object
 * they must sit. Get scans every instance method of the type, of its base types in the same
 * assembly, and of the compiler-generated classes nested in them, doing this twice and caching the
 * result. Scan gives each loaded value a string tag naming where it came from. On calls such as
 * GetComponent<T>(), Transform.Find, GetChild or Instantiate, it files the type or count into the
 * public collections. Requests made through another type's field go to the static itsMembers,
 * which GetMemberComponents reads and which grows with every type scanned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace Player
{
    // Reads a script's code for the components it asks for with GetComponent<T>(): on its own object
    // (this, this.gameObject, this.transform), on a child it finds by name (transform.Find("Icon")),
    // on the object of one of its fields, also through a copy of it (Instantiate(itsPrefab)) or a collection of such copies,
    // on a child of those that GetComponentInChildren<T>() finds and uses at once, or on a manager
    // it holds from KGFAccessor.GetObject<T>(). What the code asks for is what the scene holds there, but for
    // what it adds to its own object itself (gameObject.AddComponent<T>()).
    public class OwnComponents
    {
        /// <summary>
        /// Filled from GetComponent&lt;T&gt;() on the object itself. After both passes, Get removes
        /// the types that the code adds with AddComponent&lt;T&gt;().
        /// </summary>
        public readonly List<Type> itsOwn = new List<Type>();
        /// <summary>
        /// Keyed by the name passed to transform.Find. For GetComponentInChildren&lt;T&gt;() on the
        /// object itself, the key is the component type's own name.
        /// </summary>
        public readonly Dictionary<string, List<Type>> itsChildren = new Dictionary<string, List<Type>>();
        /// <summary>
        /// Keyed by field name. Requests through a field that holds a copy are filed under the
        /// field it was copied from (see Alias).
        /// </summary>
        public readonly Dictionary<string, List<Type>> itsFields = new Dictionary<string, List<Type>>();
        // the serialized arrays that the code reads at a fixed index, with the length that needs
        public readonly Dictionary<string, int> itsArrayLengths = new Dictionary<string, int>();
        // the fields whose objects the code reads a child of by a fixed index (GetChild(0)), with the count that needs
        public readonly Dictionary<string, int> itsChildCounts = new Dictionary<string, int>();
        // the components asked for on a manager that a field holds from KGFAccessor.GetObject<T>()
        public readonly Dictionary<Type, List<Type>> itsManagerComponents = new Dictionary<Type, List<Type>>();
        // the fields whose buttons the code reads or sets a toggle state of (GetToggled, SetToggled): toggles in the scene
        public readonly HashSet<string> itsToggles = new HashSet<string>();
        // the fields whose objects the code puts the object itself under (transform.SetParent(itsPanel.transform))
        public readonly HashSet<string> itsParents = new HashSet<string>();
        // the fields whose objects (or copies of them) the code takes a component from a child of and uses at once
        public readonly Dictionary<string, List<Type>> itsFieldChildren = new Dictionary<string, List<Type>>();

        // what the code of any script asks of another type's field ("Type/field"), found while scanning
        static readonly Dictionary<string, List<Type>> itsMembers = new Dictionary<string, List<Type>>();

        // the components asked of theField's object by the code of other scripts
        public static List<Type> GetMemberComponents(FieldInfo theField)
        {
            // The key is built the same way as the member: tag in Scan. The result is null until
            // some scanned script asks for a component on that field, and it only reflects types
            // already passed to Get.
            List<Type> aTypes;
            return itsMembers.TryGetValue(theField.DeclaringType.FullName + "/" + theField.Name, out aTypes) ? aTypes : null;
        }

        /// <summary>
        /// Maps an opcode value to its OpCode. A two-byte opcode's value carries the 0xFE prefix in
        /// its high byte and is stored as the negative short that OpCode.Value holds.
        /// </summary>
        static readonly Dictionary<short, OpCode> itsOpCodes = new Dictionary<short, OpCode>();
        /// <summary>
        /// One result per type for the whole process; every later Get for that type returns the
        /// same instance.
        /// </summary>
        static readonly Dictionary<Type, OwnComponents> itsCache = new Dictionary<Type, OwnComponents>();

        static OwnComponents()
        {
            // Every public static field of OpCodes holds an OpCode, so the table covers all the
            // opcodes the reflection library defines.
            foreach (FieldInfo aField in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                OpCode anOpCode = (OpCode)aField.GetValue(null);
                itsOpCodes[anOpCode.Value] = anOpCode;
            }
        }

        public static OwnComponents Get(Type theType)
        {
            OwnComponents aResult;
            if (itsCache.TryGetValue(theType, out aResult))
            {
                return aResult;
            }
            aResult = new OwnComponents();
            // twice: the first pass learns which fields hold the object's own transform
            for (int aPass = 0; aPass < 2; aPass++)
            {
                // Walks base types only while they sit in the script's own assembly, so
                // MonoBehaviour and other library code are not read. DeclaredOnly scans each
                // method once per pass. GetMethods returns no constructors, so field initializers
                // are not read.
                for (Type aType = theType; aType != null && aType.Assembly == theType.Assembly; aType = aType.BaseType)
                {
                    foreach (MethodBase aMethod in aType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        aResult.Scan(aMethod);
                    }
                    // coroutines and lambdas: their code sits in generated classes that reach the script through <>4__this
                    foreach (Type aNested in aType.GetNestedTypes(BindingFlags.NonPublic))
                    {
                        // Only classes nested directly in the type are read.
                        if (aNested.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute)))
                        {
                            foreach (MethodBase aMethod in aNested.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            {
                                aResult.Scan(aMethod);
                            }
                        }
                    }
                }
            }
            // what the script adds to its own object itself is not there before
            aResult.itsOwn.RemoveAll(aResult.itsAddedOwn.Contains);
            itsCache[theType] = aResult;
            return aResult;
        }

        // Where a value on the stack comes from: "" this object, "field:NAME", "child:NAME".
        void Scan(MethodBase theMethod)
        {
            // Abstract and extern methods have no body and add nothing.
            byte[] anIL = theMethod.GetMethodBody()?.GetILAsByteArray();
            if (anIL == null)
            {
                return;
            }
            // aLocals keeps the tag last stored into each local. aSinceBoundary holds the tags
            // loaded since the last statement boundary (a store, a void call, pop, branch or
            // return), which roughly stands for the current statement's arguments. aCurrent is the
            // tag of the value produced last.
            Dictionary<int, string> aLocals = new Dictionary<int, string>();
            List<string> aSinceBoundary = new List<string>();
            string aCurrent = null;
            string aString = null;
            string anArray = null;
            int anArrayIndex = -1;
            int anInt = -1;
            Type anInChildren = null;
            string anInChildrenOf = null;
            int i = 0;
            // The IL is read once, front to back, with no flow analysis: jumps are not followed,
            // and the tracked state is reset at boundaries instead.
            while (i < anIL.Length)
            {
                // A leading 0xFE marks a two-byte opcode. (short)(0xFE00 | next byte) gives the
                // same value the table was keyed with.
                short aValue = anIL[i] == 0xFE ? (short)(0xFE00 | anIL[i + 1]) : anIL[i];
                i += anIL[i] == 0xFE ? 2 : 1;
                OpCode anOpCode;
                if (!itsOpCodes.TryGetValue(aValue, out anOpCode))
                {
                    // After an unknown opcode the byte position can no longer be trusted, so the
                    // rest of the method is skipped; what was recorded before it stays.
                    return;
                }
                // Only local indexes and metadata tokens are decoded. Other operands stay 0 and
                // are skipped at the end of the loop by GetOperandSize. At this point i still
                // points at the operand.
                int anOperand = 0;
                switch (anOpCode.OperandType)
                {
                    case OperandType.ShortInlineVar:
                        anOperand = anIL[i];
                        break;
                    case OperandType.InlineVar:
                        anOperand = BitConverter.ToUInt16(anIL, i);
                        break;
                    case OperandType.InlineField:
                    case OperandType.InlineMethod:
                    case OperandType.InlineString:
                        anOperand = BitConverter.ToInt32(anIL, i);
                        break;
                }
                string aName = anOpCode.Name;
                int aPreviousInt = anInt;
                // anInt is the constant pushed by this instruction (ldc.i4.s, or ldc.i4.0 to
                // ldc.i4.8), otherwise -1; ldc.i4.m1 and plain ldc.i4 also give -1. So when
                // GetChild follows its constant directly, aPreviousInt holds the argument.
                anInt = aName == "ldc.i4.s" ? anIL[i] : aName.StartsWith("ldc.i4.") && aName.Length == 8 && char.IsDigit(aName[7]) ? aName[7] - '0' : -1;
                // Array pattern ldarg.0, ldfld ARRAY, ldc.i4 N, ldelem: with itsIcons[2], the
                // length recorded for itsIcons becomes at least 3. Any other instruction in
                // between drops the pattern.
                if (anArray != null && anArrayIndex < 0 && aName.StartsWith("ldc.i4"))
                {
                    anArrayIndex = aName == "ldc.i4.s" || aName == "ldc.i4" ? anIL[i] : aName.Length > 7 && char.IsDigit(aName[7]) ? aName[7] - '0' : -1;
                }
                else if (anArray != null && anArrayIndex >= 0 && aName.StartsWith("ldelem"))
                {
                    int aLength;
                    itsArrayLengths.TryGetValue(anArray, out aLength);
                    itsArrayLengths[anArray] = Math.Max(aLength, anArrayIndex + 1);
                    anArray = null;
                }
                else
                {
                    anArray = null;
                }
                // Only instance methods are scanned, so ldarg.0 is always this.
                if (anOpCode == OpCodes.Ldarg_0)
                {
                    aCurrent = "";
                    aSinceBoundary.Add(aCurrent);
                }
                else if (aName.StartsWith("ldarg") || anOpCode == OpCodes.Ldnull)
                {
                    aCurrent = null;
                    aSinceBoundary.Add(aCurrent);
                }
                else if (anOpCode == OpCodes.Ldfld && aCurrent == "")
                {
                    FieldInfo aField = ResolveField(theMethod, anOperand);
                    // A Unity-object field becomes the object itself if it was seen storing the
                    // own transform or GameObject (or is <>4__this), a manager tag if it was
                    // stored from KGFAccessor, and field:NAME otherwise. A generic field with a
                    // Unity-object type argument, such as List<Button>, becomes list:NAME.
                    // Anything else is untracked.
                    aCurrent = aField != null && typeof(UnityEngine.Object).IsAssignableFrom(aField.FieldType) ? itsOwnFields.Contains(aField.Name) || aField.Name == "<>4__this" ? "" : itsManagerFields.ContainsKey(aField.Name) ? itsManagerFields[aField.Name] : "field:" + aField.Name
                        : aField != null && aField.FieldType.IsGenericType && aField.FieldType.GetGenericArguments().Any(typeof(UnityEngine.Object).IsAssignableFrom) ? "list:" + aField.Name : null;
                    // The check at the top of the loop has already run for this instruction, so
                    // the array pattern goes on from the next one.
                    if (aField != null && aField.FieldType.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(aField.FieldType.GetElementType()))
                    {
                        anArray = aField.Name;
                        anArrayIndex = -1;
                    }
                    ReplaceLast(aSinceBoundary, aCurrent);
                }
                else if (anOpCode == OpCodes.Ldfld && aCurrent != null)
                {
                    // a field of another object (anEntry.itsButton): what the code asks of it sits on that field's object
                    FieldInfo aField = ResolveField(theMethod, anOperand);
                    // This branch is reached from any tagged object, not only the script itself.
                    // The member tag files requests in the shared itsMembers under the field's
                    // declaring type.
                    aCurrent = aField != null && typeof(UnityEngine.Object).IsAssignableFrom(aField.FieldType) ? "member:" + aField.DeclaringType.FullName + "/" + aField.Name : null;
                    ReplaceLast(aSinceBoundary, aCurrent);
                }
                else if (aName.StartsWith("ldloc"))
                {
                    // ldloc.0 to ldloc.3 carry the index in the name; ldloc.s, ldloc and ldloca.s
                    // carry it in the operand. A local with no stored tag loads as untracked.
                    int anIndex = aName.Length > 6 && char.IsDigit(aName[6]) ? aName[6] - '0' : anOperand;
                    aLocals.TryGetValue(anIndex, out aCurrent);
                    aSinceBoundary.Add(aCurrent);
                }
                else if (aName.StartsWith("stloc"))
                {
                    int anIndex = aName.Length > 6 && char.IsDigit(aName[6]) ? aName[6] - '0' : anOperand;
                    // aCurrent is the value being stored, because a store takes the value pushed
                    // last.
                    aLocals[anIndex] = aCurrent;
                    aSinceBoundary.Clear();
                }
                else if (anOpCode == OpCodes.Stfld)
                {
                    FieldInfo aField = ResolveField(theMethod, anOperand);
                    if (aField != null && aCurrent != null && aCurrent.StartsWith("copy:"))
                    {
                        // For itsCopy = Instantiate(itsTemplate), itsCopy becomes an alias of
                        // itsTemplate.
                        Alias(aField.Name, aCurrent.Substring(5));
                    }
                    else if (aField != null && aCurrent != null && aCurrent.StartsWith("manager:"))
                    {
                        // Remembered so that a later load of this field reads as the manager.
                        itsManagerFields[aField.Name] = aCurrent;
                    }
                    else if (aField != null && aCurrent == "" && (aField.FieldType == typeof(Transform) || aField.FieldType == typeof(RectTransform) || aField.FieldType == typeof(GameObject)))
                    {
                        // After itsRoot = transform, itsRoot.GetComponent<T>() counts as the
                        // object's own from the second pass on, which is why Get scans twice.
                        itsOwnFields.Add(aField.Name);
                    }
                    aSinceBoundary.Clear();
                }
                else if (anOpCode == OpCodes.Ldstr)
                {
                    // Kept until the next ldstr, for a Transform.Find that follows.
                    aString = ResolveString(theMethod, anOperand);
                }
                else if (anOpCode.OperandType == OperandType.InlineMethod)
                {
                    // Covers call, callvirt, newobj and the other opcodes with a method token. A
                    // constructor resolves to a ConstructorInfo, so aCalled is null for newobj.
                    MethodInfo aCalled = ResolveMethod(theMethod, anOperand) as MethodInfo;
                    string aCalledName = aCalled?.Name;
                    // Only calls on System.Collections.Generic types look for a list tag, taking
                    // the latest one since the boundary.
                    string aList = aCalled != null && aCalled.DeclaringType.Namespace == "System.Collections.Generic" ? aSinceBoundary.LastOrDefault(aValueSince => aValueSince != null && aValueSince.StartsWith("list:")) : null;
                    if (anInChildren != null && aCalled != null && !aCalled.IsStatic && aCalled.DeclaringType.IsAssignableFrom(anInChildren))
                    {
                        // a component found among its children and used at once, not kept to be looked at: a child holds it
                        Add(anInChildrenOf == "" ? "child:" + anInChildren.Name : "fieldchild:" + anInChildrenOf.Substring(anInChildrenOf.IndexOf(':') + 1), anInChildren);
                        anInChildren = null;
                        aCurrent = null;
                    }
                    else if (aCalledName == "get_gameObject" || aCalledName == "get_transform")
                    {
                    }
                    else if (aList != null)
                    {
                        // a collection of copies of a field's object (itsSlots.Add(Instantiate(itsSlotTemplate))): its elements are copies of it
                        string aCopy = aSinceBoundary.LastOrDefault(aValueSince => aValueSince != null && aValueSince.StartsWith("copy:"));
                        // itsSlots.Add(Instantiate(itsSlotTemplate)): the boundary holds
                        // list:itsSlots and then copy:itsSlotTemplate, so itsSlots is recorded as
                        // filled with copies of itsSlotTemplate.
                        if (aCalledName == "Add" && aCopy != null)
                        {
                            itsListSources[aList.Substring(5)] = aCopy;
                        }
                        // A void call ends the statement. A call returning a Unity object, such as
                        // the indexer, yields the copy tag the list was filled with, or nothing.
                        // Other return values, such as Count, keep the list tag.
                        aCurrent = aCalled.ReturnType == typeof(void) ? null : typeof(UnityEngine.Object).IsAssignableFrom(aCalled.ReturnType) ? (itsListSources.ContainsKey(aList.Substring(5)) ? itsListSources[aList.Substring(5)] : null) : aList;
                        if (aCalled.ReturnType == typeof(void))
                        {
                            aSinceBoundary.Clear();
                        }
                    }
                    else if (aCalledName == "GetComponentInChildren" && aCalled.IsGenericMethod && aCurrent != null && (aCurrent == "" || aCurrent.StartsWith("field:") || aCurrent.StartsWith("copy:")))
                    {
                        // Only when the search starts at the object itself, a field or a copy; the
                        // type waits here for its first use.
                        anInChildren = aCalled.GetGenericArguments()[0];
                        anInChildrenOf = aCurrent;
                        aCurrent = null;
                    }
                    else if (aCalledName == "Find" && aCalled.DeclaringType == typeof(Transform) && aCurrent == "" && aString != null)
                    {
                        // transform.Find("Icon").GetComponent<Image>() files Image under
                        // itsChildren["Icon"]. The name is whichever ldstr came last.
                        aCurrent = "child:" + aString;
                    }
                    else if (aCalledName == "GetChild" && aCurrent != null && aCurrent.StartsWith("field:") && aPreviousInt >= 0)
                    {
                        string aField = aCurrent.Substring(6);
                        int aCount;
                        itsChildCounts.TryGetValue(aField, out aCount);
                        // itsPanel.transform.GetChild(2) makes the child count needed for itsPanel
                        // at least 3.
                        itsChildCounts[aField] = Math.Max(aCount, aPreviousInt + 1);
                        aCurrent = null;
                    }
                    else if ((aCalledName == "GetToggled" || aCalledName == "SetToggled") && aCurrent != null && aCurrent.StartsWith("field:"))
                    {
                        itsToggles.Add(aCurrent.Substring(6));
                        aCurrent = null;
                    }
                    else if (aCalledName == "SetParent" && aSinceBoundary.Count > 1 && aSinceBoundary[aSinceBoundary.Count - 2] == "" && aCurrent != null && aCurrent.StartsWith("field:"))
                    {
                        // For transform.SetParent(itsPanel.transform), the entry just before the
                        // argument must be the object itself, so parenting some other object under
                        // the field is not counted.
                        itsParents.Add(aCurrent.Substring(6));
                        aCurrent = null;
                    }
                    else if (aCalledName == "Instantiate")
                    {
                        // The first field loaded in the statement is taken as the original:
                        // Instantiate(itsTemplate, itsParent) copies itsTemplate.
                        string aSource = aSinceBoundary.FirstOrDefault(aValueSince => aValueSince != null && aValueSince.StartsWith("field:"));
                        aCurrent = aSource != null ? "copy:" + aSource.Substring(6) : null;
                        ReplaceLast(aSinceBoundary, aCurrent);
                    }
                    else if (aCalledName == "AddComponent" && aCalled.IsGenericMethod && aCurrent == "")
                    {
                        // Only AddComponent<T>() on the object itself is counted; Get removes
                        // these types from itsOwn at the end.
                        itsAddedOwn.Add(aCalled.GetGenericArguments()[0]);
                        aCurrent = null;
                    }
                    else if (aCalledName == "GetObject" && aCalled.IsGenericMethod && aCalled.DeclaringType.Name == "KGFAccessor")
                    {
                        Type aManager = aCalled.GetGenericArguments()[0];
                        // Kept by full name so that Add can map the manager tag back to its Type.
                        itsManagerTypes[aManager.FullName] = aManager;
                        aCurrent = "manager:" + aManager.FullName;
                    }
                    else if (aCalledName == "GetComponent" && aCalled.IsGenericMethod && aCurrent != null)
                    {
                        // A request on a copy is filed under the field it was copied from. The tag
                        // is kept, so a chained GetComponent lands on the same object.
                        aCurrent = aCurrent.StartsWith("copy:") ? "field:" + aCurrent.Substring(5) : aCurrent;
                        Add(aCurrent, aCalled.GetGenericArguments()[0]);
                    }
                    else
                    {
                        aCurrent = null;
                        // a new value (newobj: a constructor) is an argument like any other
                        if ((aCalled == null && anOpCode != OpCodes.Newobj) || (aCalled != null && aCalled.ReturnType == typeof(void)))
                        {
                            aSinceBoundary.Clear();
                        }
                    }
                }
                else if (anOpCode == OpCodes.Pop || anOpCode.FlowControl == FlowControl.Branch || anOpCode.FlowControl == FlowControl.Cond_Branch || anOpCode.FlowControl == FlowControl.Return)
                {
                    // Statement ends and jumps: no tag is carried past them.
                    aCurrent = null;
                    aSinceBoundary.Clear();
                }
                // A pending GetComponentInChildren type lasts only until the next store, pop, jump
                // or return, so a result kept in a variable is not recorded.
                if (aName.StartsWith("st") || anOpCode == OpCodes.Pop || anOpCode.FlowControl != FlowControl.Next && anOpCode.FlowControl != FlowControl.Call)
                {
                    anInChildren = null;
                }
                // Moves past the operand; above, i was left at its start.
                i += GetOperandSize(anOpCode.OperandType, anIL, i);
            }
        }

        // a field load takes the place of the object it was loaded from
        static void ReplaceLast(List<string> theValues, string theValue)
        {
            // On an empty list the value is appended, so the load still counts.
            if (theValues.Count > 0)
            {
                theValues[theValues.Count - 1] = theValue;
            }
            else
            {
                theValues.Add(theValue);
            }
        }

        /// <summary>
        /// Types already recorded under the alias, from methods scanned earlier, are copied to the
        /// source. From then on, Add redirects the alias name itself. The alias's own entry in
        /// itsFields stays.
        /// </summary>
        void Alias(string theField, string theSource)
        {
            List<Type> aTypes;
            if (itsFields.TryGetValue(theField, out aTypes))
            {
                foreach (Type aType in aTypes)
                {
                    Add("field:" + theSource, aType);
                }
            }
            itsAliases[theField] = theSource;
        }

        /// <summary>
        /// These map a copy-holding field to its original, a list field to the copy tag of its
        /// elements, and manager fields to their tags; they also hold own-object fields, added
        /// types and manager types. All of them persist between Get's two passes.
        /// </summary>
        readonly Dictionary<string, string> itsAliases = new Dictionary<string, string>();
        readonly Dictionary<string, string> itsListSources = new Dictionary<string, string>();
        readonly HashSet<string> itsOwnFields = new HashSet<string>();
        readonly HashSet<Type> itsAddedOwn = new HashSet<Type>();
        readonly Dictionary<string, string> itsManagerFields = new Dictionary<string, string>();
        readonly Dictionary<string, Type> itsManagerTypes = new Dictionary<string, Type>();

        /// <summary>
        /// Chooses the collection from the tag's prefix, creating it on first use, and adds the
        /// type only once, so the second pass does not double the entries.
        /// </summary>
        void Add(string theSource, Type theType)
        {
            List<Type> aTypes;
            if (theSource == "")
            {
                aTypes = itsOwn;
            }
            else if (theSource.StartsWith("manager:"))
            {
                Type aManager = itsManagerTypes[theSource.Substring(8)];
                if (!itsManagerComponents.TryGetValue(aManager, out aTypes))
                {
                    itsManagerComponents[aManager] = aTypes = new List<Type>();
                }
            }
            else if (theSource.StartsWith("member:"))
            {
                // member: requests go to the static itsMembers, shared by every scanned type.
                if (!itsMembers.TryGetValue(theSource.Substring(7), out aTypes))
                {
                    itsMembers[theSource.Substring(7)] = aTypes = new List<Type>();
                }
            }
            else if (theSource.StartsWith("fieldchild:"))
            {
                string aField = theSource.Substring(11);
                if (!itsFieldChildren.TryGetValue(aField, out aTypes))
                {
                    itsFieldChildren[aField] = aTypes = new List<Type>();
                }
            }
            else if (theSource.StartsWith("child:"))
            {
                string aChild = theSource.Substring(6);
                if (!itsChildren.TryGetValue(aChild, out aTypes))
                {
                    itsChildren[aChild] = aTypes = new List<Type>();
                }
            }
            else
            {
                // What is left is field:NAME. An aliased name is redirected to its source before
                // the type is filed.
                string aField = theSource.Substring(6);
                string anAlias;
                if (itsAliases.TryGetValue(aField, out anAlias))
                {
                    aField = anAlias;
                }
                if (!itsFields.TryGetValue(aField, out aTypes))
                {
                    itsFields[aField] = aTypes = new List<Type>();
                }
            }
            if (!aTypes.Contains(theType))
            {
                aTypes.Add(theType);
            }
        }

        /// <summary>
        /// A token that fails to resolve gives null, and the scanner treats that as untracked; the
        /// same holds for fields and strings below.
        /// </summary>
        static MethodBase ResolveMethod(MethodBase theMethod, int theToken)
        {
            try
            {
                return theMethod.Module.ResolveMethod(theToken);
            }
            catch (Exception)
            {
                return null;
            }
        }

        static FieldInfo ResolveField(MethodBase theMethod, int theToken)
        {
            try
            {
                return theMethod.Module.ResolveField(theToken);
            }
            catch (Exception)
            {
                return null;
            }
        }

        static string ResolveString(MethodBase theMethod, int theToken)
        {
            try
            {
                return theMethod.Module.ResolveString(theToken);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Operand sizes follow the IL encoding. A switch holds a 4-byte count and 4 bytes per
        /// target, so 3 targets take 16 bytes. Tokens, 4-byte integers, long branches and float32
        /// values take 4 bytes.
        /// </summary>
        static int GetOperandSize(OperandType theType, byte[] theIL, int theIndex)
        {
            switch (theType)
            {
                case OperandType.InlineNone:
                    return 0;
                case OperandType.ShortInlineBrTarget:
                case OperandType.ShortInlineI:
                case OperandType.ShortInlineVar:
                    return 1;
                case OperandType.InlineVar:
                    return 2;
                case OperandType.InlineI8:
                case OperandType.InlineR:
                    return 8;
                case OperandType.InlineSwitch:
                    return 4 + 4 * BitConverter.ToInt32(theIL, theIndex);
                default:
                    return 4;
            }
        }
    }
}
