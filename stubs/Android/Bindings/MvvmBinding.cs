// Stand-in of MVVM Light's Android Binding and SetBinding (its platform library needs Android): a
// one-way binding that follows the source's PropertyChanged and sets the target property.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace GalaSoft.MvvmLight.Helpers
{
    public abstract class Binding
    {
        public abstract void Detach();
    }

    public class Binding<TSource, TTarget> : Binding
    {
        readonly INotifyPropertyChanged source;
        readonly string sourceProperty;
        readonly Func<TSource> read;
        readonly object target;
        readonly PropertyInfo targetProperty;

        internal Binding(Expression<Func<TSource>> sourceExpression, Expression<Func<TTarget>> targetExpression)
        {
            var sourceMember = (MemberExpression)sourceExpression.Body;
            source = Evaluate(sourceMember.Expression) as INotifyPropertyChanged;
            sourceProperty = sourceMember.Member.Name;
            read = sourceExpression.Compile();
            var targetMember = (MemberExpression)targetExpression.Body;
            target = Evaluate(targetMember.Expression);
            targetProperty = (PropertyInfo)targetMember.Member;
            if (source != null)
                source.PropertyChanged += OnPropertyChanged;
            Update();
        }

        static object Evaluate(Expression expression) =>
            Expression.Lambda<Func<object>>(Expression.Convert(expression, typeof(object))).Compile()();

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == sourceProperty)
                Update();
        }

        void Update()
        {
            object value = read();
            if (targetProperty.PropertyType == typeof(string))
                value = value?.ToString();
            targetProperty.SetValue(target, value);
        }

        public override void Detach()
        {
            if (source != null)
                source.PropertyChanged -= OnPropertyChanged;
        }
    }

    public static class BindingExtensions
    {
        /// <summary>
        /// Unlike MVVM Light, no binding mode, fallback or null value can be passed, so each
        /// binding is one-way from source to target.
        /// </summary>
        public static Binding<TSource, TTarget> SetBinding<TSource, TTarget>(this object owner, Expression<Func<TSource>> sourcePropertyExpression, Expression<Func<TTarget>> targetPropertyExpression) =>
            new Binding<TSource, TTarget>(sourcePropertyExpression, targetPropertyExpression);
    }
}
