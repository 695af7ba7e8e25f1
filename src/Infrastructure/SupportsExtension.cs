/*
 * XAML markup extension that turns a feature flag into a visibility value. When the markup is
 * evaluated, it asks the current profile whether Feature is supported and yields Visible or
 * Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using SolsaVels.Profiler.BackEnd.Profiles;

namespace SolsaVels.Profiler.Client.Infrastructure
{
    public class SupportsExtension : MarkupExtension
    {
        public SupportsExtension()
        {}

        public SupportsExtension(SupportedFeatures feature)
        {
            Feature = feature;
        }

        public SupportsExtension(SupportedFeatures feature, string convertTo)
        {
            Feature = feature;
            ConvertTo = convertTo;
        }

        public string ConvertTo
        {
            get;
            set;
        }

        public SupportedFeatures Feature
        {
            get;
            set;
        }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            // Collapsed, not Hidden, so an element for an unsupported feature takes no layout
            // space.
            return Profile.Current.Supports(Feature) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
