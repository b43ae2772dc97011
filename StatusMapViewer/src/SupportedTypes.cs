/*
 * Returns a new array on each call, listing the two data model types DiagnosticStatus and Asset.
 */
using System;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace StatusMapViewer
{
    public static class SupportedTypes
    {
        public static Type[] GetTypes()
        {
            return new Type[] { typeof(DiagnosticStatus), typeof(Asset) };
        }
    }
}
