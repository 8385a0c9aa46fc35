using System.Linq;
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.Financial;
using Xunit;

namespace Enterprise.Tests
{
    public class ModelRuleTests
    {
        [Fact]
        public void TreatmentFlattensItsItemsWithEveryParentBeforeItsChildren()
        {
            var child = new TreatmentItem { InternalId = 2, InternalParentId = 1 };
            var grandChild = new TreatmentItem { InternalId = 3, InternalParentId = 2 };
            var root = new TreatmentItem { InternalId = 1 };
            var savedChild = new TreatmentItem { Id = 11, TreatmentItemParentId = 10 };
            var savedRoot = new TreatmentItem { Id = 10 };
            var treatment = new Treatment();
            treatment.TreatmentItems.AddRange(new[] { grandChild, savedChild, child, root, savedRoot });

            var flat = treatment.GetFlattenChildList();

            Assert.Equal(new[] { root, child, grandChild, savedRoot, savedChild }, flat.ToArray());
        }

        [Fact]
        public void ClonedParentPaymentHasItsOwnCopiesOfTheChildPayments()
        {
            var parent = new ServicePayment { Id = 1, IsParentPayment = true, Amount = 150 };
            parent.Children.Add(new ServicePayment { Id = 2, ParentId = 1, Amount = 100 });
            parent.Children.Add(new ServicePayment { Id = 3, ParentId = 1, Amount = 50 });

            var clone = parent.CloneServicePayment();
            clone.Children[0].Amount = 90;

            Assert.NotSame(parent.Children, clone.Children);
            Assert.Equal(new[] { 2, 3 }, clone.Children.Select(x => x.Id));
            Assert.Equal(100, parent.Children[0].Amount);
            Assert.True(clone.IsParentPayment);
        }
    }
}
