/*
 * Filter that keeps statements whose duration is above or below a threshold typed as text. Value
 * is held as a string and counts as valid only when it parses as a double. IsValidStatement then
 * compares each statement's duration against it using Operator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using SolsaVels.Profiler.BackEnd.Bridge;

namespace SolsaVels.Profiler.Client.Model.Filtering
{
	[Serializable]
	[DisplayName("Duration")]
	public class FilterByDuration : AbstractFilter
	{
		#region Static Constructor

		/// <summary>
		/// This needs an entry for every operator in SupportedOperators, or LabelFor throws when
		/// the tooltip is built.
		/// </summary>
		private static readonly Dictionary<ExpressionType, string> expressionDescriptions = new Dictionary<ExpressionType, string>
			{
				{ ExpressionType.GreaterThan, "is greater than" },
				{ ExpressionType.LessThan, "is less than" }
			};

		#endregion

		private ExpressionType @operator;

		public ExpressionType[] SupportedOperators
		{
			get
			{
				return new[] { ExpressionType.GreaterThan, ExpressionType.LessThan };
			}
		}

		private string value;
		public virtual string Value
		{
			get { return value; }
			set
			{
				this.value = value;
				NotifyOfPropertyChange("Value");
				NotifyOfPropertyChange("IsValid");
			}
		}

		public ExpressionType Operator
		{
			get { return @operator; }
			set
			{
				@operator = value;
				NotifyOfPropertyChange("Operator");
				NotifyOfPropertyChange("IsValid");
			}
		}

		public FilterByDuration()
		{
			// Set through the property so that the default also raises change notifications.
			Operator = ExpressionType.GreaterThan;
		}

		public override bool IsValid
		{
			get { return (Operator == ExpressionType.GreaterThan || Operator == ExpressionType.LessThan) && IsDouble(Value); }
		}

		public override string ToolTip
		{
			// For example, GreaterThan with Value "250" reads "Total duration is greater than
			// 250ms."
			get { return string.Format("Total duration {0} {1}ms.", LabelFor(Operator), Value); }
		}

		protected static string LabelFor(ExpressionType type)
		{
			if (!expressionDescriptions.ContainsKey(type))
				throw new InvalidOperationException("A label for the ExpressionType, " + type + ", should be added to expressionDescriptions.");

			return expressionDescriptions[type];
		}

		public override Boolean IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			switch (Operator)
			{
				case ExpressionType.GreaterThan:
					return GreaterThanDuration(snapshot);
				case ExpressionType.LessThan:
					return LessThanDuration(snapshot);
				default:
					throw new InvalidOperationException("No idea what to do: " + Operator);
			}
		}

		/// <summary>
		/// A statement without a duration fails both comparisons. Value is parsed again on every
		/// call and must parse, which IsValid checks. With "100", a duration of 150 passes
		/// GreaterThan and fails LessThan.
		/// </summary>
		private bool LessThanDuration(IFilterableStatementSnapshot statement)
		{
			return statement.Duration.Value.HasValue && statement.Duration.Value < Convert.ToDouble(Value);
		}

		private bool GreaterThanDuration(IFilterableStatementSnapshot statement)
		{
			return statement.Duration.Value.HasValue && statement.Duration.Value > Convert.ToDouble(Value);
		}

		#region private helpers

		private static bool IsDouble(object value)
		{
			if (value == null)
				return false;
			try
			{
				// Parses with the current culture, the same as the comparisons, so a decimal
				// separator accepted here is accepted there.
				Convert.ToDouble(value);
				return true;
			}
			catch
			{
				return false;
			}
		}

		#endregion
	}
}
