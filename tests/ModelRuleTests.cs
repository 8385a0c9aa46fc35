/*
 * Checks two model rules. A treatment lists its item tree depth first, with each item before its
 * children and the roots in the order they were added. Cloning a parent payment gives the clone
 * its own list of children, and its own child objects.
 */
using System.Linq;
using BLUE.Abstract.Briefcase;
using BLUE.Abstract.Financial;
using Xunit;

namespace Enterprise.Tests
{
    public class ModelRuleTests
    {
        [Fact]
        public void TreatmentFlattensItsItemTreeWithEveryParentBeforeItsChildren()
        {
            var grandChild = new TreatmentItem { Id = 3 };
            var child = new TreatmentItem { Id = 2 };
            child.TreatmentItems.Add(grandChild);
            var root = new TreatmentItem { Id = 1 };
            root.TreatmentItems.Add(child);
            var secondRoot = new TreatmentItem { Id = 4 };
            var treatment = new Treatment();
            treatment.TreatmentItems.AddRange(new[] { root, secondRoot });

            Assert.Equal(new[] { root, child, grandChild, secondRoot }, treatment.GetFlattenChildList().ToArray());
        }

        [Fact]
        public void ClonedParentPaymentHasItsOwnCopiesOfTheChildPayments()
        {
            var parent = new ServicePayment { Id = 1, IsParentPayment = true, Amount = 150 };
            parent.Children.Add(new ServicePayment { Id = 2, ParentId = 1, Amount = 100 });
            parent.Children.Add(new ServicePayment { Id = 3, ParentId = 1, Amount = 50 });

            var clone = parent.CloneServicePayment();
            // The clone's first child is set to 90 while the original's first child must still
            // read 100. That holds only if the child payments themselves are copied, not just the
            // list that holds them.
            clone.Children[0].Amount = 90;

            Assert.NotSame(parent.Children, clone.Children);
            Assert.Equal(new[] { 2, 3 }, clone.Children.Select(x => x.Id));
            Assert.Equal(100, parent.Children[0].Amount);
            Assert.True(clone.IsParentPayment);
        }
    }
}
