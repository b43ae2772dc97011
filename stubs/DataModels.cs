// Stand-in for the maker's data models: the members that the parts use.
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum AssetType
    {
        NotDefined,
        LightSignalGroup,
        VisualSignalCore
    }

    public enum RequestType
    {
        Create,
        Update,
        Delete
    }

    public enum ResponseStatusType
    {
        Default,
        Success,
        Error
    }

    public class Asset
    {
        public long Id { get; set; }

        public string Uid { get; set; }

        public string ExternalKey { get; set; }

        public AssetType Type { get; set; }

        public List<AssetParameter> Parameters { get; set; } = new List<AssetParameter>();
    }

    public class AssetParameter
    {
        public string Key { get; set; }

        public object Value { get; set; }
    }

    public class AssetCollection : List<Asset> { }

    public class DiagnosticStatus { }

    public class Request
    {
        public Request() { }

        public Request(object content)
        {
            this.Content = content;
        }

        public string Uid { get; set; }

        public RequestType Type { get; set; }

        public object Content { get; set; }
    }

    public class Response
    {
        public string Uid { get; set; }

        public ResponseStatusType Status { get; set; }

        public object Content { get; set; }

        public string Message { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.DataModels.Topology
{
    public class Arc
    {
        public string Uid { get; set; }
    }

    public class ArcGeometry
    {
        public int Code { get; set; }
    }

    public class Node
    {
        public int Code { get; set; }
    }

    public class LogicalNode
    {
        public string Uid { get; set; }
    }

    public class Path
    {
        public string Uid { get; set; }
    }

    public class PathWithArcs { }

    public class DetectionUnitLogicalNode
    {
        public string DetectionUnitUid { get; set; }
    }
}
