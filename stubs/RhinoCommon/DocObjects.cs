// Stand-in for the Rhino host and its RhinoCommon SDK: the document's objects and views, written
// from the DogboneDaddy plug-in's calls. Not Rhino's code.
using Rhino.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType
    {
        Brep = 16,
        Extrusion = 1073741824
    }

    public class ObjectAttributes
    {
        public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();
    }

    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; }

        // Only breps and extrusions are ever added.
        internal ObjectType ObjectType => Geometry is Extrusion ? ObjectType.Extrusion : ObjectType.Brep;
    }

    // The objects of a document, in the order added.
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly List<RhinoObject> objects = new List<RhinoObject>();

        public Guid AddExtrusion(Extrusion extrusion) => Add(extrusion, null);

        public Guid AddBrep(Brep brep) => Add(brep, null);

        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);

        // The object keeps its id and attributes and now holds the brep.
        public bool Replace(Guid objectId, Brep brep)
        {
            RhinoObject found = objects.Find(o => o.Id == objectId);
            if (found == null)
            {
                return false;
            }
            found.Geometry = brep;
            return true;
        }

        Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            var added = new RhinoObject(geometry, attributes ?? new ObjectAttributes());
            objects.Add(added);
            return added.Id;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ObjRef
    {
        readonly RhinoObject picked;

        internal ObjRef(RhinoObject picked)
        {
            this.picked = picked;
        }

        public Guid ObjectId => picked.Id;

        public RhinoObject Object() => picked;

        public Brep Brep() => picked.Geometry as Brep ?? ((Extrusion)picked.Geometry).ToBrep();
    }

    public class ViewTable
    {
        // There is no viewport in the stand-in, so there is nothing to redraw.
        public void Redraw()
        {
        }
    }
}
