using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace RedisItemViewer.ViewModel
{
    public interface IOpenKmlManager
    {
        void Open(string name, object item);
    }

    public class OpenKmlManager : IOpenKmlManager
    {
        private static readonly XNamespace Kml = "http://www.opengis.net/kml/2.2";

        /// <summary>
        /// Writes the item to the temporary folder as a KML document, a placemark per element of a
        /// collection with the element's JSON as its description, and opens it with the system's
        /// program for .kml files.
        /// </summary>
        public void Open(string name, object item)
        {
            name = string.Join("_", (name ?? "item").Split(Path.GetInvalidFileNameChars()));
            var items = item is IEnumerable list && item is not string ? list.Cast<object>() : new[] { item };
            var file = Path.Combine(Path.GetTempPath(), name + ".kml");
            new XDocument(new XElement(Kml + "kml", new XElement(Kml + "Document", new XElement(Kml + "name", name),
                items.Select((x, i) => new XElement(Kml + "Placemark",
                    new XElement(Kml + "name", $"{name} {i + 1}"),
                    new XElement(Kml + "description", JsonConvert.SerializeObject(x))))))).Save(file);
            Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
        }
    }
}
