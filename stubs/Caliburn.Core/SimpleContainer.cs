// Stand-in for Caliburn.Core (Caliburn 1.x, which no registry serves): the service container the
// client registers its models and commands in, served through the Common Service Locator.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ServiceLocation;

namespace Caliburn.Core
{
	public class SimpleContainer : ServiceLocatorImplBase
	{
		private readonly Dictionary<Type, Func<object>> handlersByType = new Dictionary<Type, Func<object>>();
		private readonly Dictionary<string, Func<object>> handlersByKey = new Dictionary<string, Func<object>>();

		/// <summary>The handler is called on every resolve of the service.</summary>
		public void AddHandler(Type service, Func<object> handler)
		{
			lock (handlersByType)
				handlersByType[service] = handler;
		}

		public void RegisterSingleton<TService, TImplementation>()
			where TImplementation : TService
		{
			RegisterSingleton(typeof(TService), typeof(TImplementation));
		}

		public void RegisterSingleton(Type service, Type implementation)
		{
			AddHandler(service, Singleton(implementation));
		}

		public void RegisterSingleton(string key, Type implementation)
		{
			lock (handlersByType)
				handlersByKey[key] = Singleton(implementation);
		}

		private Func<object> Singleton(Type implementation)
		{
			object instance = null;
			var padlock = new object();
			return () =>
			{
				lock (padlock)
					return instance ?? (instance = BuildInstance(implementation));
			};
		}

		protected override object DoGetInstance(Type serviceType, string key)
		{
			Func<object> handler;
			lock (handlersByType)
			{
				if (key != null)
				{
					if (!handlersByKey.TryGetValue(key, out handler))
						throw new InvalidOperationException("Nothing is registered under the key " + key);
				}
				else if (!handlersByType.TryGetValue(serviceType, out handler))
					handler = null;
			}
			if (handler != null)
				return handler();
			if (serviceType.IsAssignableFrom(GetType()))
				return this;
			if (serviceType.IsAbstract || serviceType.IsInterface)
				throw new InvalidOperationException("Nothing is registered for " + serviceType);
			return BuildInstance(serviceType);
		}

		protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
		{
			return new[] { DoGetInstance(serviceType, null) };
		}

		/// <summary>Builds a new instance through its longest public constructor, resolving each argument.</summary>
		private object BuildInstance(Type type)
		{
			var constructor = type.GetConstructors()
				.OrderByDescending(c => c.GetParameters().Length)
				.FirstOrDefault();
			if (constructor == null)
				return Activator.CreateInstance(type);
			var arguments = constructor.GetParameters()
				.Select(p => DoGetInstance(p.ParameterType, null))
				.ToArray();
			return constructor.Invoke(arguments);
		}
	}
}
