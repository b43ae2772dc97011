/*
 * Entry point that passes the DependencyFactory singleton and command-line arguments to the
 * service chassis and awaits it.
 */
namespace Braroro.Elvovia.TC.Omnia.AssetManager
{
    using Braroro.Elvovia.Libs.DependencyInjection;
    using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
    using System.Threading.Tasks;

    public static class Program
    {
        public static async Task Main(string[] args)
        {
            await ServiceProgram.Main(DependencyFactory.Instance, args);
        }
    }
}
