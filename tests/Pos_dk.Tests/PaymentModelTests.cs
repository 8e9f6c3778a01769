using System;
using Pos_dk.Models;
using Xunit;

namespace Pos_dk.Tests
{
    // The payment admin screen keeps a Clone of each loaded payment and saves those whose
    // HasChanges is true.
    public class PaymentModelTests
    {
        // Every field HasChanges compares holds a value other than its default, so a field that
        // Clone leaves out shows up as a change of an untouched payment.
        [Fact]
        public void HasChanges_OnlyAnEditedPaymentIsSaved()
        {
            var payment = new PaymentModel
            {
                Id = 9, CountryId = 1, Name = "Gavekort", IsInternalPayment = true, Amount = 100m, IsActive = true,
                IsActiveInPurchase = true, IsRevenue = true, GiftCardNo = "GC-1", GiftCardExpirationDate = new DateTime(2030, 1, 1),
                DebitName = "Debet", CreditName = "Kredit", DebitAccountNumber = "1000", CreditAccountNumber = "2000",
                IsCash = true, IsCredit = true, IsExternalGiftCard = true
            };
            payment.OriginalCopy = payment.Clone();
            Assert.False(payment.HasChanges());

            payment.IsCash = false;
            Assert.True(payment.HasChanges());
        }
    }
}
