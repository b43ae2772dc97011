/*
 * Registers the ClosedXML-based writer as the IExcelWriter implementation and returns the same
 * factory so registrations can be chained.
 */
using Braroro.Elvovia.Libs.DependencyInjection;

namespace FileWriting.Excel
{
    public static class DependencyFactoryExtensions
    {
        public static IDependencyFactory UseEPPlusExcelWriter(this IDependencyFactory dependencyFactory)
        {
            dependencyFactory.RegisterType<IExcelWriter, ClosedXmlExcelWriter>();
            return dependencyFactory;
        }
    }
}
