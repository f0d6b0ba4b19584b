/*
 * Holds one instance of each available transform, created with the loader. GetTransform returns
 * the first transform whose form type has the same Code and Version as the one requested, compared
 * exactly and case-sensitively, or null when none matches.
 */
using Jpk.Conversion.Csv.Transforms;
using System.Collections.Generic;
using System.Linq;

namespace Jpk.Conversion.Csv.Utilities
{
    public class TransformLoader
    {
        private ICsvToJpkTransform[] transforms;

        public TransformLoader()
        {
            transforms = new[]
            {
                new Vat1_10_Transform()
            };
        }

        public ICsvToJpkTransform GetTransform(FormType formType)
        {
            return transforms.FirstOrDefault(x => x.SupportedFormType.Code == formType.Code && x.SupportedFormType.Version == formType.Version);
        }

        public List<FormType> GetSupportedFormTypes()
        {
            return transforms.Select(x => x.SupportedFormType).ToList();
        }
    }
}
