/*
 * Reports whether GlobalInfo.FunctionsList contains any entry whose Name is exactly
 * "GroupPriceChange"; the comparison is case-sensitive.
 */
using System;
using System.Data;
using System.Linq;
using Caliburn.Micro;
using Pos_dk.View;
using System.Windows;
using Pos_dk.Models;

namespace Pos_dk.Helper
{
    public static class LicenseAccessRights
    {
        public static bool IsGroupPriceChange()
        {
            return (GlobalInfo.FunctionsList.Where(x => x.Name == "GroupPriceChange").Count()>0);
        }
    }
}
