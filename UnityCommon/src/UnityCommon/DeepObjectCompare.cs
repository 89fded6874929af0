/*
 * Compares two objects of one type field by field through reflection, logging each difference and
 * a mismatch total, and can also fill an object with random test values. compare resets the shared
 * counter and visited map, then deepCompare walks the fields that getAllFields yields, recursing
 * into class fields and collection elements. randomize walks the same field set, allocating null
 * class fields, none of a type already being filled, before recursing into them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;


namespace UnityCommon
{
	public class DeepObjectCompare
	{
		System.Random rand = new System.Random ();
		/// <summary>
		/// Number of fields examined during the current compare, reported as the denominator of the
		/// mismatch summary.
		/// </summary>
		int counter;
		/// <summary>
		/// Maps each reference-typed object entered on the first side to the one it was paired
		/// with; it is null outside compare.
		/// </summary>
		Dictionary<object, object> visited;
		/// <summary>
		/// The types randomize is filling, outermost first.
		/// </summary>
		List<System.Type> filling = new List<System.Type>();

		public DeepObjectCompare ()
		{

		}

		/// <summary>
		/// Returns how many mismatches were found under ob1 and ob2, logging each with header as a
		/// dotted path such as "Player:stats.hp"; compareType picks which type's fields are read.
		/// </summary>
		int deepCompare (string header, object ob1, object ob2, System.Type compareType = null)
		{
			// quick check for object nullness, and type mismatch 
			if (ob1 == ob2) {
				return 0;
			}
			if (ob1 == null || ob2 == null) {
				SOLVEDEXDebug.Log ("NULL objects for " + header + "  ob1=" + ob1 + "   and ob2=" + ob2);
				return 1;
			}
			if (ob1.GetType () != ob2.GetType ()) {
				SOLVEDEXDebug.Log ("type mismatch for object at  " + header + ":  " + ob1.GetType().Name + " vs " + ob2.GetType ().Name);
				return 1;
			}
			// simple non-object types and strings just get compared directly
			if (ob1.GetType ().IsValueType || ob1 is string) {
				if (ob1.Equals (ob2)) {
					return 0;
				}
				SOLVEDEXDebug.Log ("mismatch values for " + header + " type:" + ob1.GetType ().Name + " :" + ob1.ToString () + ": vs :" + ob2.ToString () + ":");
				return 1;
			}

			// avoid recursions!
			if (visited.ContainsKey (ob1)) {
				// An object already entered must map to the same counterpart again: a cycle ends
				// here with 0, while a different pairing counts as one mismatch.
				if (visited[ob1] != ob2) {
					SOLVEDEXDebug.Log ("recursion mismatch from:" + header);
					return 1; 
				}
				return 0;
			}
			int result = 0;
			visited [ob1] = ob2;

			if (compareType == null) {
				compareType = ob1.GetType();
			}

			foreach (FieldInfo info in getAllFields(compareType)) {
				counter++;
				// recursively compare all serializable fields

				// special cases for list and dictionary types
				if (typeof(System.Collections.IEnumerable).IsAssignableFrom(info.FieldType)) {
					// list: each list should have the same number of elements in the same order
					System.Collections.IEnumerable il1 = (info.GetValue (ob1) as System.Collections.IEnumerable);
					System.Collections.IEnumerable il2 = (info.GetValue (ob2) as System.Collections.IEnumerable);
					// null check
					if (il1 == null || il2 == null) {
						// One null side counts as one mismatch, and both null counts as equal; the
						// null side is shown as the text <NULL> in the log.
						if (il1 != il2) {
							if (il1 == null) {
								il1 = "<NULL>";
							}
							if (il2 == null) {
								il2 = "<NULL>";
							}
							SOLVEDEXDebug.Log ("NULL list for " + header+ info.Name + "  list1=" + il1 + "   and list2=" + il2);
							result++;
						}
					} else
					if (typeof(System.Collections.IDictionary).IsAssignableFrom(info.FieldType)) {
						// dictionary: each item in first dictionary should a matching item in the second
						// values are stored separately
						System.Collections.IDictionary id1 = info.GetValue(ob1) as System.Collections.IDictionary;
						System.Collections.IDictionary id2 = info.GetValue(ob2) as System.Collections.IDictionary;
						// A key missing from the second leaves val2 null, which deepCompare
						// reports as a null mismatch unless val is also null; keys only the second
						// holds are compared against null the same way.
						System.Collections.IDictionaryEnumerator ienum1 = id1.GetEnumerator();
						while (ienum1.MoveNext()) {
							object val = ienum1.Value;
							object val2 = null;
							if (id2.Contains(ienum1.Key)) {
								// found a matching key, compares the values
								val2 = id2[ienum1.Key];

							}
							result += deepCompare(header + info.Name + ".", val, val2);
						}
						foreach (object key in id2.Keys) {
							if (!id1.Contains(key)) {
								result += deepCompare(header + info.Name + ".", null, id2[key]);
							}
						}
					} else {
						int index = 0;
						System.Collections.IEnumerator iter1 = il1.GetEnumerator();
						System.Collections.IEnumerator iter2 = il2.GetEnumerator();
						while (true) {
							bool more1 = iter1.MoveNext();
							bool more2 = iter2.MoveNext();
							if (more1 && more2) {
								index++;
								// compare each element
								result += deepCompare(header + info.Name + ".", iter1.Current, iter2.Current);
							} else {
								// When one side runs out first, the rest of the longer one is
								// drained to find its length. For lists of 3 and 5, index is 3 and
								// iter2 already sits on element 4; draining gives count 2, so the
								// log reads 3 vs 5 and one mismatch is counted.
								if (more1 != more2) {
									int count = 0;
									while (more1) {
										more1 = iter1.MoveNext();
										count++;
									}
									while (more2) {
										more2 = iter2.MoveNext();
										count++;
									}
									SOLVEDEXDebug.Log ("mismatch list size for " + header + info.Name + 
									                    " " + index + " vs " + (index+count));
									result++;
								}
								break;
							}
						}
					}
				} else if (info.FieldType.IsClass) {
					// these are same types so recursively compare fields
					result += deepCompare(header + info.Name + ".", info.GetValue(ob1), info.GetValue(ob2));
				} else if (info.FieldType.IsValueType) {
					if (!info.GetValue(ob1).Equals(info.GetValue(ob2))) {
						SOLVEDEXDebug.Log ("mismatch values for " + header + info.Name + " type:" + info.FieldType.Name + " :" + info.GetValue(ob1).ToString() + ": vs :" + info.GetValue(ob2).ToString() + ":");
						result++;		
					}
				}

			}
			return result;
		}

		IEnumerable<FieldInfo> getAllFields (System.Type t)
		{
			while (t != null) {
				// GetFields also returns inherited public fields, so the DeclaringType check keeps
				// each field at the level that declares it while the loop climbs through base
				// types.
				foreach (FieldInfo info in t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)) {
					if (info.DeclaringType == t) {
						// Each check skips fields whose type is the named type or one of its
						// bases, so fields typed as System.Object are dropped as well.
						if (info.FieldType.IsAssignableFrom (typeof(UnityEngine.GameObject))) {
							continue;
						}
						if (info.FieldType.IsAssignableFrom (typeof(UnityEngine.Object))) {
							continue;
						}
						if (info.FieldType.IsAssignableFrom (typeof(UnityEngine.Sprite))) {
							continue;
						}
						if (info.FieldType.IsAssignableFrom (typeof(AdvancedInspector.InspectAttribute))) {
							continue;
						}
						if (info.FieldType.IsAssignableFrom (typeof(UnityEngine.AudioClip))) {
							continue;
						}
						if (info.FieldType.Name == "FontProperties") {
							continue;
						}
						if (info.FieldType.Namespace != null) {
							if (info.FieldType.Namespace.Contains ("UnityEngine")) {
								continue;
							}
						}
						yield return info;
					}
				}

				t = t.BaseType;
				// The climb stops once the base is UnityEngine.Object or System.Object, so fields
				// of engine base classes are never yielded.
				if (t.IsAssignableFrom (typeof(UnityEngine.Object))) {
					break;
				}
			}
		}

		public void randomize (object ob1)
		{
			randomize (ob1, ob1.GetType (), null);
		}

		public void randomize (object ob1, System.Type t, System.Type ignoreType)
		{
			filling.Add(t);
			foreach (FieldInfo info in getAllFields(t)) {
				if (info.FieldType.IsValueType) {
					if (info.FieldType.IsAssignableFrom (typeof(int))) {
						info.SetValue (ob1, rand.Next());
					} else
					if (info.FieldType.IsAssignableFrom (typeof(byte))) {
						info.SetValue (ob1, (byte)rand.Next());
					} else
					if (info.FieldType.IsAssignableFrom (typeof(float))) {
						// rand.Next() is non-negative, so floats land between 0 and about 0.1
						// times int.MaxValue.
						info.SetValue (ob1, 0.1f*rand.Next());
					} else 	
					if (info.FieldType.IsAssignableFrom (typeof(bool))) {
						info.SetValue (ob1, (rand.Next() & 1) > 0);
					} else 	
					if (info.FieldType.IsAssignableFrom (typeof(string))) {
						info.SetValue (ob1, rand.Next().ToString());
					}
				} else   					
				if (info.FieldType.IsAssignableFrom (typeof(string))) {
					info.SetValue(ob1, rand.Next().ToString());
				} else if (typeof(System.Collections.IEnumerable).IsAssignableFrom(info.FieldType)) {
					// Each collection field is replaced with a new empty instance: an empty array, or
					// for a concrete type one from its parameterless constructor. A field typed as an
					// interface or abstract class keeps its value.
					if (info.FieldType.IsArray) {
						info.SetValue(ob1, System.Array.CreateInstance(info.FieldType.GetElementType(), 0));
					} else if (!info.FieldType.IsAbstract) {
						info.SetValue(ob1, System.Activator.CreateInstance(info.FieldType));
					}
				} else 
				if (info.FieldType.IsClass) {
					// ignoreType stops recursion into fields of that type or its bases.
					if (ignoreType != null && info.FieldType.IsAssignableFrom(ignoreType)) {
						continue;
					}
					if (info.GetValue(ob1) == null) {
						// an empty field of a type being filled further up stays empty; allocating it
						// would recurse without end
						if (filling.Contains(info.FieldType)) {
							continue;
						}
						// this is an easier way of allocating an object without requiring null constructors
						info.SetValue(ob1, System.Runtime.Serialization.FormatterServices.GetUninitializedObject(info.FieldType));
					}
					randomize(info.GetValue(ob1), info.FieldType, ignoreType);
				}
			}
			filling.RemoveAt(filling.Count - 1);
		}			

		public void compare (string message, object p1, object p2, System.Type t = null)
		{
			if (t == null) {
				t = p1.GetType ();
			}
			// The counter and visited map are reset on each call and visited is cleared
			// afterwards, so deepCompare works only when it is reached through here.
			counter = 0;
			visited = new Dictionary<object, object>();

			int result = deepCompare (p1.GetType().Name + ":", p1, p2, t);

			if (result > 0) {
				SOLVEDEXDebug.Log (message + " error: " + result + " mismatches of " + counter);
			} 
			visited = null;
		}
	}
}
