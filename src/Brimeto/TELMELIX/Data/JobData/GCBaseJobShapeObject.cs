using System;
using System.Drawing;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Data;

namespace Brimeto.TELMELIX.Data.JobData
{
	/// <summary>
	/// Base class for job data shape objects.
	/// </summary>
	public abstract class GCBaseJobShapeObject : IGCShapeObject, INLFormattableSmartString
	{
        private readonly GCJobDocument _ownerDocument;

        /// <summary>
        /// Color.Empty marks a shape that has had no colour set, and GetColor returns it until
        /// SetColor is called.
        /// </summary>
        private Color _color = Color.Empty;
        private int _loadTimePoint;

        public abstract NLBoundary Boundary { get; }
        public abstract object this[ShapeAttribute attribute] { get; }

        public abstract bool IsVisible();
        public abstract NLSmartString ToSmartString();

        public int LoadTimePoint
        {
            get { return _loadTimePoint; }
            set { _loadTimePoint = value; }
        }

        public IGCShapeObjectDocument OwnerDocument { get { return _ownerDocument; } }
        protected GCJobDocument JobDocument { get { return _ownerDocument; } }

		/// <summary>
		/// Overloaded base constructor to establish the linkage of this instance to a document.
		/// </summary>
		/// <param name="ownerDocument">The instance of GCJobDocument that contains this instance.</param>
		public GCBaseJobShapeObject( GCJobDocument ownerDocument )
		{
            _ownerDocument = ownerDocument;
        }

        public virtual IGCShapeLayer GetLayer()
        {
            return null;
        }

        public virtual Color GetColor()
        {
            return _color;
        }

        public virtual void SetColor( Color color )
        {
            _color = color;
        }

        public void ResetToInitialColor()
        {
        }

        /// <summary>
        /// The default of Double.MaxValue means a shape without its own distance calculation is
        /// never nearer than one that has it.
        /// </summary>
        public virtual double DistanceFrom( NLLocation loc )
        {
            return Double.MaxValue;
        }

        /// <summary>
        /// Indexer to easily get a list of multiple attributes.
        /// </summary>
        /// <param name="attributes">attributes names to get</param>
        /// <returns>list of properties as an IShapeAttributeMap</returns>
        public virtual IShapeAttributeMap this[params ShapeAttribute[] attributes]
        {
            get
            {
                var list = new ShapeAttributeMap();
                // Each requested attribute goes through the single-attribute indexer, so a
                // subclass's lookup decides every value. Attributes that come back null are left
                // out of the map, so callers must check for a key instead of a null value.
                foreach ( var at in attributes )
                {
                    object val = this[at];
                    if ( val != null )
                    {
                        list[at] = val;
                    }
                }
                return list;
            }
        }

        #region Base class (Object) overrides

        /// <summary>
        /// Equality and hashing stay reference-based, so two shapes with equal attributes are still
        /// distinct objects, for example as dictionary keys.
        /// </summary>
        public virtual bool Equals( IGCShapeObject other )
        {
            return base.Equals(other);
        }

        public override bool Equals( object obj )
        {
            return base.Equals( obj );
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The explicit interface member sends the call to the abstract ToSmartString, so both
        /// routes give the same text.
        /// </summary>
        NLSmartString INLFormattableSmartString.ToSmartString()
        {
            return ToSmartString();
        }

		#endregion

    }
}
