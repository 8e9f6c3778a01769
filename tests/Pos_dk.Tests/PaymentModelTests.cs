using System;
using Pos_dk.Models;
using Xunit;

namespace Pos_dk.Tests
{
    // The payment admin screen keeps a Clone of each loaded payment and saves those whose
    // HasChanges is true.
    public class PaymentModelTests
    {
        [Fact]
        public void HasChanges_OnlyAnEditedPaymentIsSaved()
        {
            var payment = new PaymentModel { Id = 4, Name = "Kontant", IsCash = true, IsActive = true };
            payment.OriginalCopy = payment.Clone();
            Assert.False(payment.HasChanges());

            payment.IsCash = false;
            Assert.True(payment.HasChanges());
        }

        [Fact]
        public void HasChanges_AnUntouchedGiftCardPaymentIsNotSaved()
        {
            var payment = new PaymentModel { Id = 9, Name = "Gavekort", GiftCardNo = "GC-1", GiftCardExpirationDate = new DateTime(2030, 1, 1) };
            payment.OriginalCopy = payment.Clone();
            Assert.False(payment.HasChanges());
        }
    }
}
