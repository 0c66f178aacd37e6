using System;
using System.ComponentModel;

namespace Torrinor.MvcInfrastructure
{
    /// <summary>
    /// Gives a model property a second request name that AliasModelBinder binds it under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class BindAliasAttribute : Attribute
    {
        public BindAliasAttribute(string alias)
        {
            this.Alias = alias;
        }

        /// <summary>
        /// The other name of the property in the request.
        /// </summary>
        public string Alias { get; }

        /// <summary>
        /// The property under its alias: reads and writes go to the property itself.
        /// </summary>
        internal sealed class AliasedPropertyDescriptor : PropertyDescriptor
        {
            private readonly PropertyDescriptor inner;

            public AliasedPropertyDescriptor(string alias, PropertyDescriptor inner)
                : base(alias, null)
            {
                this.inner = inner;
            }

            public override Type ComponentType => this.inner.ComponentType;

            public override bool IsReadOnly => this.inner.IsReadOnly;

            public override Type PropertyType => this.inner.PropertyType;

            public override bool CanResetValue(object component)
            {
                return this.inner.CanResetValue(component);
            }

            public override object GetValue(object component)
            {
                return this.inner.GetValue(component);
            }

            public override void ResetValue(object component)
            {
                this.inner.ResetValue(component);
            }

            public override void SetValue(object component, object value)
            {
                this.inner.SetValue(component, value);
            }

            public override bool ShouldSerializeValue(object component)
            {
                return this.inner.ShouldSerializeValue(component);
            }
        }
    }
}
