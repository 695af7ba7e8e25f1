/*
 * Registers a DataTemplate for each presenter type, so that WPF shows the matching view whenever a
 * presenter appears as content. Types are found by reflection over this assembly. Concrete types
 * in the Model namespace are presenters and UIElement types are views, and the two are paired by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace SolsaVels.Profiler.Client.Infrastructure
{
	public static class MvpConfiguration
	{
		public static void InferViewsFromPresenters(ResourceDictionary resources)
		{
			var rules = MatchPresentersToViews();

			foreach (var rule in rules)
			{
				var dataTemplate = CreateDataTemplate(rule.Value, rule.Key);
				// A template already defined for the data type wins; skipping it also keeps Add
				// from throwing on a duplicate key.
				if(resources.Contains(dataTemplate.DataTemplateKey))
				{
					//Since we're defining the templates in sessionPresenter.xaml ( we have to, because of the markup type AqiStar.TextBox ), we do defensive coding here so we dont have to write all the templates by hand plus an empty setup 
					continue;
				}
				resources.Add(dataTemplate.DataTemplateKey, dataTemplate);
			}
		}

		private static Dictionary<Type, Type> MatchPresentersToViews()
		{
			var presenters = from type in Assembly.GetExecutingAssembly().GetTypes()
							 where type.FullName.StartsWith("SolsaVels.Profiler.Client.Model")
								   && !type.IsAbstract
							 select type;

			// presenters is a deferred query, so this check and each lookup below run it again
			// over the assembly's types.
			var first = presenters.FirstOrDefault();

			if(first == null) throw new Exception("I expected to find some presenters");

			var views = from view in Assembly.GetExecutingAssembly().GetTypes()
						where typeof(UIElement).IsAssignableFrom(view)
						select view;
			var result = new Dictionary<Type, Type>();
			foreach (var view in views)
			{
				var presenter = GetPresenterForView(view, presenters);
				if (presenter == null)
					continue;

				// If two views map to the same presenter, Dictionary.Add throws.
				result.Add(presenter, view);
			}

			return result;
		}

		private static Type GetPresenterForView(Type type, IEnumerable<Type> presenters)
		{
			// Every "View" in the name is replaced, so SessionView is matched against
			// SessionPresenter, SessionModel or Session, and the first match in type order is
			// taken.
			var presenterName = type.Name.Replace("View", "Presenter");
			var modelName = type.Name.Replace("View", "Model");
		    var bareName = type.Name.Replace("View", "");

			var presenter =
				(from p in presenters
				 where
					 p.Name == presenterName
					 || p.Name == modelName
					 || p.Name == bareName
				 select p).FirstOrDefault();

			return presenter;
		}

		private static DataTemplate CreateDataTemplate(Type viewType, Type dataType)
		{
			var template = new DataTemplate(dataType);
			var control = new FrameworkElementFactory(viewType);
			template.VisualTree = control;

			return template;
		}
	}
}
