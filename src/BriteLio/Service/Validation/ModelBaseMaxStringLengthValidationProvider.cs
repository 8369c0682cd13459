using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using BriteLio.Common.Attribute.Validation;
using BriteLio.Transport.Models;

namespace BriteLio.Service.Validation
{
    public class ModelBaseMaxStringLengthValidationProvider : IValidationMetadataProvider
    {
        /// <summary>
        /// Applied to every public string property of a public ModelBase type that has no explicit
        /// length attribute.
        /// </summary>
        public const int DefaultMaxStringLength = 1000;

        public void CreateValidationMetadata(ValidationMetadataProviderContext context)
        {
            // Only properties get a default; parameters and types are skipped.
            if (context.Key.MetadataKind != ModelMetadataKind.Property)
                return;

            if (context.Key.ModelType != typeof(string))
                return;

            // Same logic as ModelMetadata.IsPublic, but that property isn't available here.

            var containerType = context.Key.ContainerType;
            // A null container means a top-level model, which is not a property of a ModelBase.
            if(containerType == null || !typeof(ModelBase).IsAssignableFrom(containerType))
                return;

            if (!containerType.IsPublic && !containerType.IsNestedPublic)
                return;

            var propertyInfo = context.Key.PropertyInfo;
            if (propertyInfo == null || propertyInfo.GetMethod?.IsPublic != true)
                return;

            // An explicit length attribute takes precedence over the default.
            if (propertyInfo.GetCustomAttributes(typeof(MaxLengthAttribute), inherit: true).Any())
                return;
            if (propertyInfo.GetCustomAttributes(typeof(StringLengthAttribute), inherit: true).Any())
                return;
            
            // Special attributes that require the WebUI to handle the 1000bytes < length < Max w/ linebreak case.
            if (propertyInfo.GetCustomAttributes(typeof(PrinterNameAttribute), inherit: true).Any())
                return;
            // Special attributes that require the WebUI to handle the 1000bytes < length < Max w/ linebreak case.
            if (propertyInfo.GetCustomAttributes(typeof(HostNameAttribute), inherit: true).Any())
                return;

            // The error message is a key the WebUI translates, not display text.
            var stringLengthAttribute = new StringLengthAttribute(DefaultMaxStringLength)
            {
                ErrorMessage = "ERROR_DEFAULT_STRING_MAX_LENGTH"
            };
            context.ValidationMetadata.ValidatorMetadata.Add(stringLengthAttribute);
        }
    }
}
