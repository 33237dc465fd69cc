using System;
using System.Collections;
using Raltero.Api;
using UnityEngine;
using Raltero.Utils;
using Raltero.Core.Services;

namespace Raltero.Core
{
	/// <summary>
	/// Describes a coroutine that can be run by the CoroutineServiceBehaviour.
	/// </summary>
	internal class CoroutineDescriptor
	{		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name='description'>
		/// Description.
		/// </param>
		/// <param name='coroutineDelegate'>
		/// Coroutine delegate.
		/// </param>
		/// <exception cref='ArgumentNullException'>
		/// Is thrown when the coroutineDelegate parameter is null.
		/// </exception>
		public CoroutineDescriptor(string description, CoroutineDelegate coroutineDelegate)
		{
			Validation.CheckNotNull(coroutineDelegate, "coroutineDelegate");
			CoroutineId = NextCoroutineId;
			Description = description;
			CoroutineDelegate = coroutineDelegate;
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name='description'>
		/// Description.
		/// </param>
		/// <param name='coroutine'>
		/// Coroutine.
		/// </param>
		/// <exception cref='ArgumentNullException'>
		/// Is thrown when the coroutine parameter is null.
		/// </exception>
		public CoroutineDescriptor(string description, IEnumerator coroutine)
		{
			Validation.CheckNotNull(coroutine, "coroutine");
			CoroutineId = NextCoroutineId;
			Description = description;
			Coroutine = coroutine;
		}
		
		/// <summary>
		/// The next coroutine identifier.
		/// </summary>
		/// <value>
		/// The next coroutine identifier.
		/// </value>
		private static int NextCoroutineId{ get { return coroutineId++; }}
		private static int coroutineId;

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		public string Description { get; private set; }

		/// <summary>
		/// Gets or sets the coroutine.
		/// </summary>
		/// <value>
		/// The coroutine.
		/// </value>
		public IEnumerator Coroutine
		{
			get
			{
				if (coroutine == null)
					coroutine = CoroutineDelegate();
				return coroutine;
			}
			private set
			{
				coroutine = value;
			}
		}
		private IEnumerator coroutine;
		
		/// <summary>
		/// Gets or sets the coroutine delegate.
		/// </summary>
		/// <value>
		/// The coroutine delegate.
		/// </value>
		private CoroutineDelegate CoroutineDelegate { get; set; }

		/// <summary>
		/// Gets or sets the coroutine identifier.
		/// </summary>
		/// <value>
		/// The coroutine identifier.
		/// </value>
		public int CoroutineId { get; private set; }

		/// <summary>
		/// Coroutine invocation flags.
		/// </summary>
		private CoroutineFlags flags;
		
		/// <summary>
		/// Gets the flags.
		/// </summary>
		/// <value>
		/// The flags.
		/// </value>
		public CoroutineFlags Flags{ get { return flags;} }

		/// <summary>
		/// Gets a value indicating whether this <see cref="CoroutineDescriptor"/> requires unity.
		/// </summary>
		/// <value>
		/// <c>true</c> if requires unity; otherwise, <c>false</c>.
		/// </value>
		public bool RequiresUnity
		{
			get
			{
				return ((Flags & CoroutineFlags.UnityCoroutine) != 0);
			}
		}
	}
}
