// Stand-in for Caliburn.Core (Caliburn 1.x, which no registry serves): the change-notification base
// class of the client's models.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Caliburn.Core
{
	[Serializable]
	public class PropertyChangedBase : INotifyPropertyChanged
	{
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Raises PropertyChanged; an empty name means all properties.</summary>
		public virtual void NotifyOfPropertyChange(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
		{
			var body = property.Body;
			var unary = body as UnaryExpression;
			if (unary != null)
				body = unary.Operand;
			NotifyOfPropertyChange(((MemberExpression)body).Member.Name);
		}
	}
}
