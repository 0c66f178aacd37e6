using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.Mvc;

namespace Torrinor.MvcInfrastructure
{
    /// <summary>
    /// Lets a form field bind under the name given by BindAliasAttribute, as well as under the
    /// property's own name.
    /// </summary>
    public class AliasModelBinder: DefaultModelBinder
    {
        protected override PropertyDescriptorCollection GetModelProperties(
            ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var properties = base.GetModelProperties(controllerContext, bindingContext);

            var aliasedProperties = new List<PropertyDescriptor>();
            foreach (var property in GetTypeDescriptor(controllerContext, bindingContext).GetProperties().Cast<PropertyDescriptor>())
            {
                // Find out which properties can be aliased
                foreach (var aliasAttr in property.Attributes.OfType<BindAliasAttribute>())
                {
                    aliasedProperties.Add(new BindAliasAttribute.AliasedPropertyDescriptor(aliasAttr.Alias, property));

                    // Pair up all the validators for the aliased property with the new alias. 
                    // Obviously if the alias doesn't match the parameter, this won't make a difference.
                    if (bindingContext.PropertyMetadata.ContainsKey(property.Name))
                    {
                        // Add throws if the alias already exists as a metadata key, for example
                        // another property's name or a repeated alias.
                        bindingContext.PropertyMetadata.Add(aliasAttr.Alias, bindingContext.PropertyMetadata[property.Name]);
                    }
                }
            }

            // Aliased descriptors come after the originals, so binding is offered both names.
            return new PropertyDescriptorCollection(properties.Cast<PropertyDescriptor>().Concat(aliasedProperties).ToArray());
        }
    }
}
