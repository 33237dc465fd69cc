using System;

namespace Ixviro.V1_1
{
	// the call's result (seconds, a CoroutineHandle ...) is waited for before the next call of the event
	[AttributeUsage(AttributeTargets.Method)]
	public class WaitableAttribute : Attribute
	{
		public readonly bool waitable;

		public WaitableAttribute(bool waitable)
		{
			this.waitable = waitable;
		}
	}

	// order of a method in the event editor's list
	[AttributeUsage(AttributeTargets.Method)]
	public class EventDisplayPriorityAttribute : Attribute
	{
		public readonly int priority;

		public EventDisplayPriorityAttribute(int priority)
		{
			this.priority = priority;
		}
	}

	// whether the class's static methods are offered as event calls
	[AttributeUsage(AttributeTargets.Class)]
	public class ExposeStaticMethodsAsEventsAttribute : Attribute
	{
		public readonly bool expose;

		public ExposeStaticMethodsAsEventsAttribute(bool expose)
		{
			this.expose = expose;
		}
	}

	// the type of object an ObjectByPath field refers to
	[AttributeUsage(AttributeTargets.Field)]
	public class ObjectTypeAttribute : Attribute
	{
		public readonly Type type;

		public ObjectTypeAttribute(Type type)
		{
			this.type = type;
		}
	}

	// the inspector shows the fields of the field's object in place
	[AttributeUsage(AttributeTargets.Field)]
	public class ExplodeInInspectorAttribute : Attribute
	{
	}
}
