namespace BLUE.Abstract.Briefcase
{
    /// <summary>
    /// The restorative product of a filled tooth: a MedProduct.
    /// </summary>
    public class RestorativeMedProduct : MedProduct
    {
        public RestorativeMedProduct()
        {
        }

        public RestorativeMedProduct(MedProduct iMedProduct) : base(iMedProduct)
        {
        }
    }

    /// <summary>
    /// The product applied by a treatment item: a MedProduct.
    /// </summary>
    public class TreatmentMedProduct : MedProduct
    {
        public TreatmentMedProduct()
        {
        }

        public TreatmentMedProduct(MedProduct iMedProduct) : base(iMedProduct)
        {
        }
    }
}
