/*
 * Reads one public member of a chosen component by reflection, turns its value into a string and
 * fires the trueEvent of the first Condition that accepts it, or elseEvent when none does. Awake
 * resolves the member once: a name ending in "()" means a public parameterless instance method,
 * otherwise a public field and then a public property. Signal reads the member on every call, and
 * Condition.Check compares strings for equality, parses floats for ordering, and treats an empty
 * compareValue as a truth test.
 */
using UnityEngine;
using System.Reflection;
using System.Collections.Generic;

namespace Ixviro.V1_1
{
	/// <summary>
	/// Event value switch. Use reflection to check booleans or call methods that return true/false
	/// </summary>
    public class EventValueSwitch : MonoBehaviour
    {
        [System.Serializable]
        public class Condition
        {
            static Dictionary<string, int> _operatorToIndex;
            static Dictionary<string, int> _equalityToIndex;

            // "true" "false" "<" "<=" ">" ">="
            public string compareOperator;
            public string compareValue;
            public EventCallback trueEvent;

            /// <summary>
            /// Operators fall into groups: "=" and "==" test equality, "!=" and "&lt;&gt;"
            /// inequality, the four ordering operators compare as floats, and a null, empty or
            /// other operator (such as "true" or "false") falls through to the truth test at the
            /// end.
            /// </summary>
            public bool Check(string value)
            {
                if( compareOperator != null )
				{
	                if( _equalityToIndex == null )
					{
						// to index swich uses a switch statement on strings.
						// otherwise check each string against each if branch with a string comparison
						// although Dictionary's TryGetValue may be most optimal because GetHashCode may be faster than a string comparison.
						_equalityToIndex = new Dictionary<string, int>()
						{
							{ string.Empty, 0 },
							{ "=", 1 },
							{ "==", 1 },
							{ "!=", 2 },
							{ "<>", 2 },
							{ "<", 3 },
							{ "<=", 3 },
							{ ">", 3 },
							{ ">=", 3 }
						};
					}

					int equalityTypeIndex;
					if( _equalityToIndex.TryGetValue( compareOperator, out equalityTypeIndex ) )
					{
						switch( equalityTypeIndex )
						{
							// An empty operator leaves the switch and reaches the truth test
							// below.
							case 0:
								break;
							case 1:
								// equal
								// NOTE: double equals shouldn't be used with floats, unless we can ensure they came from the same place.
								return value == compareValue;
							case 2:
								// not equal
								return value != compareValue;
							case 3:
							default:
								// will branch we'll see if we have greater and less than conditions which are on strings	
								float leftFloat, rightFloat;
								// Both sides must parse as floats, e.g. "3" with "<=" and
								// compareValue "5" gives true, while "abc" with "<" gives false.
								if( float.TryParse( value, out leftFloat ) && float.TryParse( compareValue, out rightFloat ) )
								{
									if( _operatorToIndex == null )
									{
										_operatorToIndex = new Dictionary<string, int>()
										{
											{ "<", 0 },
											{ "<=", 1 },
											{ ">", 2 },
											{ ">=", 3 }
										};
									}

									int index;
									if( _operatorToIndex.TryGetValue( compareOperator, out index ) )
									{
										switch( index )
										{
											case 0:
												// less
												return leftFloat < rightFloat;
											case 1:
												// less or equal
												return leftFloat <= rightFloat;
											case 2:
												// greater
												return leftFloat > rightFloat;
											case 3:
												// greater or equal
												return leftFloat >= rightFloat;
										}
									}
								}
								// it wasn't a number on one side, so it can't be less or greater
								return false;
						}
					}
				}

				// With a non-empty compareValue this is plain equality; with an empty one, any
				// value other than "false" or "0" counts as true, and an operator of "false"
				// inverts the result, e.g. value "0" with operator "false" passes.
				return compareValue.Length != 0 ? value == compareValue : (value != "false" && value != "0") != (compareOperator == "false");
            }
        }

        enum MemberType
        {
            Uninitialized,
            Missing,
            Method,
            Field,
            Property
        }

        public Component component;
        public string attributeName;

        // "true" "false" "<" "<=" ">" ">="
        public Condition[] ifs;
        public EventCallback elseEvent;

        /// <summary>
        /// Together with memberType, caches the resolved member; Missing marks a lookup that found
        /// nothing so Signal does not retry it.
        /// </summary>
        private MemberInfo memberInfo = null;
        private MemberType memberType = MemberType.Uninitialized;

        void Awake()
        {
            // Returning early leaves memberType Uninitialized, which lets Signal retry the lookup
            // later.
            if (!component || attributeName == null || attributeName.Length == 0)
            {
                return;
            }

            System.Type componentType = component.GetType();
            if (attributeName.EndsWith("()"))
            {
                // Strips the trailing "()" and asks for an overload with no parameters.
                memberInfo = componentType.GetMethod(attributeName.Substring(0, attributeName.Length - 2), BindingFlags.Instance | BindingFlags.Public, null, System.Type.EmptyTypes, null);
                if (memberInfo != null)
                {
                    memberType = MemberType.Method;
                }
            }
            else
            {
                memberInfo = componentType.GetField(attributeName, BindingFlags.Instance | BindingFlags.Public);
                if (memberInfo != null)
                {
                    memberType = MemberType.Field;
                }
                else
                {
                    memberInfo = componentType.GetProperty(attributeName, BindingFlags.Instance | BindingFlags.Public);
                    if (memberInfo != null)
                    {
                        memberType = MemberType.Property;
                    }
                }
            }

            if (memberInfo == null)
            {
                memberType = MemberType.Missing;
            }
        }

        public void Signal()
        {
            if (!component)
            {
                elseEvent.Invoke();
                return;
            }
            if (attributeName == null || attributeName.Length == 0)
            {
                elseEvent.Invoke();
                return;
            }

            if (ifs.Length == 0)
            {
                elseEvent.Invoke();
                return;
            }

            // Retries resolution when Awake returned early or has not run, but not after a lookup
            // already marked the member Missing.
            if (memberInfo == null && memberType != MemberType.Missing)
            {
                Awake();
            }

            // A Missing member leaves the value empty, so conditions are checked against "".
            string memberValue = string.Empty;
            if (memberInfo != null)
            {
                switch (memberType)
                {
                    case MemberType.Method:
                        memberValue = ConvertToString(((MethodInfo)memberInfo).Invoke(component, null));
                        break;
                    case MemberType.Field:
                        memberValue = ConvertToString(((FieldInfo)memberInfo).GetValue(component));
                        break;
                    case MemberType.Property:
                        memberValue = ConvertToString(((PropertyInfo)memberInfo).GetValue(component, null));
                        break;
                }
            }

            foreach (Condition condition in ifs)
            {
                if (condition.Check(memberValue))
                {
                    condition.trueEvent.Invoke();
                    return;
                }
            }

            elseEvent.Invoke();
        }

        /// <summary>
        /// Bools become lowercase "true" or "false" to match the truth test in Check; anything else
        /// uses its ToString, and null concatenates to an empty string.
        /// </summary>
        public static string ConvertToString(object o)
        {
            if (o is bool)
            {
                return ((bool)o) ? "true" : "false";
            }

            return o + string.Empty;
        }
    }
}
