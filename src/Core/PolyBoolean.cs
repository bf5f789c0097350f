/*
 * Stores polygon contours as circular doubly linked rings of VNODE vertices, each owned by a PLINE
 * whose head node is itself the first vertex. Contours are grouped into POLYAREA objects chained
 * in a circular f/b list. A contour is built by linking nodes after its head, then running
 * poly_PreContour to drop near-duplicate vertices, recount them, rebuild the bounding box and set
 * the orientation bit. The bounding box and that bit are then used by poly_InsideContour and
 * poly_InclContour. A static counter shared by all contours caps how many nodes can be created.
 */
using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// Polygon contour helpers based on Osaki paper decomposition.
	/// </summary>
	public class PolyBoolean
	{
		public class Vector
		{
			private double[] mVertex = new double[2];

			public double this[int aIdx]
			{
				get { return mVertex[aIdx]; }
				set { mVertex[aIdx] = value; }
			}
		}

		public class VNODE
		{
			public Vector point = new Vector();
			public VNODE next;
			public VNODE prev;
			public uint Flags;

			public struct T
			{
				public VNODE link;
			}

			public T t;
		}

		public class PLINE
		{
			public PLINE next;
			public uint Count;
			public uint Flags;
			public double xmin;
			public double ymin;
			public double xmax;
			public double ymax;
			public int area;
			public bool bReverse;
			public ushort polyNmbr;
			public byte redVal;
			public byte smVal;
			public string strName;
			public VNODE head = new VNODE();
		}

		public class POLYAREA
		{
			public POLYAREA f;
			public POLYAREA b;
			public PLINE contours;
		}

		public const uint PlFOrient = 0x00000100;
		public const uint PlfDir = 0x00000100;
		public const uint PlfInv = 0x00000000;

		/// <summary>
		/// Incremented by poly_CreateNode and decremented whenever poly_PreContour or
		/// poly_ClrContour unlinks a node. Because it is static, the MaxNumNodes cap applies across
		/// all contours together.
		/// </summary>
		static uint AllocatedNodes;

		private const uint MaxNumNodes = 10000;
		private const double Epsilon = 1e-13;
		private const double RBIGNUM = 1e30f;

		/***** vector algebra *****/
		public static void vect_init(Vector v, double x, double y)
		{
			v[0] = x;
			v[1] = y;
		}

		public static POLYAREA poly_Create()
		{
			POLYAREA p = new POLYAREA();

			poly_Init(p);

			return p;
		}

		public static void poly_Clear(POLYAREA P)
		{
			PLINE c = null;

			exc.Assert(P != null);

			while ((c = P.contours) != null)
			{
				P.contours = c.next;
				poly_DelContour(c);
			}
		}

		public static void poly_Free(POLYAREA p)
		{
			POLYAREA pn = null;

			if (p == null)
				return;

			for (pn = p.f; pn != p; pn = p.f)
			{
				poly_Clear(pn);
				pn.f.b = pn.b;
				pn.b.f = pn.f;
			}

			poly_Clear(pn);

			p = null;
		}

		/***** polygon *****/
		public static void poly_M_Incl(ref POLYAREA list, POLYAREA a)
		{
			if (list == null)
			{
				a.f = a.b = a;
				list = a;
			}
			else
			{
				a.f = list;
				a.b = list.b;
				// Inserts a at the tail of the circular chain, just before list. The right-hand
				// assignment runs first on the old tail, setting its f to a, and only then is
				// list.b changed.
				list.b = list.b.f = a;
			}
		}

		public static void poly_InclVertex(VNODE after, VNODE node)
		{
			exc.Assert(after != null);
			exc.Assert(node != null);

			node.prev = after;
			node.next = after.next;
			after.next = after.next.prev = node;
		}

		public static VNODE poly_CreateNode(Vector v)
		{
			VNODE n = null;

			if (v == null)
				return null;

			if (AllocatedNodes < MaxNumNodes)
				n = new VNODE();

			if (n == null)
				return null;

			AllocatedNodes++;

			n.Flags = 0;
			n.t.link = null;
			vect_copy(n.point, v);
			// A new node links to itself in both directions, so it stays a one-node ring until
			// poly_InclVertex splices it after another node.
			n.prev = n.next = n;

			return n;
		}

		/***** contours *****/
		public static PLINE poly_NewContour(Vector v)
		{
			PLINE c = new PLINE();

			poly_IniContour(c);

			if (v != null)
			{
				vect_copy(c.head.point, v);
				cntrbox_adjust(c, v);
			}

			return c;
		}

		public static bool poly_InclContour(POLYAREA p, PLINE c)
		{
			PLINE cur = null;

			if (c == null || p == null)
				return false;

			// A contour carrying the PlfDir orientation is accepted only as the first contour of
			// an empty area. Any other contour is appended at the end of the chain, and only when
			// a first contour already exists.
			if (GETBITS(c, PlFOrient) == PlfDir)
			{
				if (p.contours != null)
					return false;

				p.contours = c;
			}
			else
			{
				if (p.contours == null)
					return false; // 1st contour of poly

				for (cur = p.contours; cur.next != null; cur = cur.next) ;
				cur.next = c;
				c.next = null;
			}

			return true;
		}

		public static void poly_DelContour(PLINE c)
		{
			if (c == null)
				return;

			poly_ClrContour(c);
			c = null;
		}

		public static void poly_PreContour(PLINE C, bool optimize)
		{
			double area = 0;
			VNODE cur = null;
			VNODE prev = null;
			VNODE next = null;

			exc.Assert(C != null);

			if (optimize) /* eliminate redundant vertices */
			{
				for (prev = C.head, cur = prev.next; cur != C.head; prev = cur, cur = next)
				{
					next = cur.next;

					// Compares each vertex with its predecessor within Epsilon on both axes. A
					// duplicate is unlinked and cur is reset to prev, so the next pass compares
					// prev with the following vertex. The head itself is never removed.
					if (IsZero(prev.point[0], cur.point[0]) && IsZero(prev.point[1], cur.point[1]))
					{
						poly_ExclVertex(cur);
						cur = null;

						if (AllocatedNodes > 0)
							--AllocatedNodes;

						cur = prev;
					}
				}
			}

			C.Count = 0;
			C.xmin = C.xmax = C.head.point[0];
			C.ymin = C.ymax = C.head.point[1];

			cur = C.head;
			prev = cur.prev;

			if (cur != prev)
			{
				do
				{
					// Shoelace term giving twice the signed area over the ring. For head (0,0)
					// followed by (1,0), (1,1), (0,1), only the edge from (1,1) to (0,1)
					// contributes, giving (1 − 0)·(1 + 1) = 2, so the sum is positive and PlfDir
					// is set.
					area += (prev.point[0] - cur.point[0]) * (prev.point[1] + cur.point[1]);

					cntrbox_adjust(C, cur.point);
					++C.Count;

					prev = cur;
					cur = cur.next;
				} while (cur != C.head);
			}

			if (C.Count > 2)
			{
				// Only rings of three or more vertices get an orientation. The new Flags value is
				// built from the head node's Flags (cur is back at C.head) with the orientation
				// bit set to PlfInv for negative area, else PlfDir.
				C.Flags = SETBITS(cur, PlFOrient, area < 0 ? PlfInv : PlfDir);
			}
		}

		public static void poly_InvContour(PLINE c)
		{
			VNODE cur = null;
			VNODE next = null;

			exc.Assert(c != null);

			cur = c.head;

			do
			{
				next = cur.next;
				cur.next = cur.prev;
				cur.prev = next;
				cur = next;
			} while (cur != c.head);

			c.Flags ^= PlFOrient;
		}

		public static bool poly_InsideContour(PLINE c, Vector p, bool aCheckBounds)
		{
			bool inside = false;
			VNODE cur = new VNODE();
			VNODE next = null;

			if (aCheckBounds && !cntrbox_pointin(c, p))
				return false;

			for (cur = c.head; ; cur = next)
			{
				next = cur.next;

				// Even-odd ray test. An edge counts only when it straddles p's Y, with one end
				// inclusive and the other exclusive, so a shared vertex is not counted twice.
				// Horizontal edges never pass, which also keeps the division below nonzero.
				if ((cur.point[1] <= p[1] && p[1] < cur.prev.point[1]) || (cur.prev.point[1] <= p[1] && p[1] < cur.point[1]))
				{
					// Computes the X where the edge meets the horizontal line through p, and
					// toggles inside when p lies left of it. For the edge (2,0)–(2,4) and p =
					// (1,1), the crossing X is 2 and 1 < 2 toggles.
					if (p[0] < (cur.prev.point[0] - cur.point[0])
							* (p[1] - cur.point[1])
							/ (cur.prev.point[1] - cur.point[1])
							+ (cur.point[0]))
					{
						inside = !inside;
					}
				}

				if (next == c.head)
					break;
			}

			return inside;
		}

		private static bool cntrbox_pointin(PLINE c, Vector p)
		{
			return (p[0] >= c.xmin && p[1] >= c.ymin && p[0] <= c.xmax && p[1] <= c.ymax);
		}

		private static void poly_Init(POLYAREA p)
		{
			p.f = p.b = p;
			p.contours = null;
		}

		private static void poly_ExclVertex(VNODE node)
		{
			exc.Assert(node != null);

			node.prev.next = node.next;
			node.next.prev = node.prev;
		}

		private static void poly_IniContour(PLINE c)
		{
			if (c == null)
				return;

			c.next = null;
			c.Flags = 0;
			c.Count = 0;
			// Resetting the head to zero and linking it to itself leaves an empty ring. The
			// inverted RBIGNUM box lets the first cntrbox_adjust set all four bounds.
			vect_copy(c.head.point, vect_zero());
			c.head.next = c.head.prev = c.head;
			c.xmin = c.ymin = RBIGNUM;
			c.xmax = c.ymax = -RBIGNUM;
			c.area = 0;
			c.bReverse = false;
			c.redVal = 0;
			c.smVal = 0;
			c.strName = null;
		}

		private static void vect_copy(Vector des, Vector sou)
		{
			des[0] = sou[0];
			des[1] = sou[1];
		}

		private static Vector vect_zero()
		{
			Vector zero = new Vector();
			zero[0] = 0.0;
			zero[1] = 0.0;
			return zero;
		}

		static void poly_ClrContour(PLINE c)
		{
			VNODE cur = null;

			exc.Assert(c != null);

			while ((cur = c.head.next) != c.head)
			{
				poly_ExclVertex(cur);

				cur = null;

				if (AllocatedNodes > 0)
					--AllocatedNodes;
			}

			poly_IniContour(c);
		}

		private static void cntrbox_adjust(PLINE c, Vector p)
		{
			c.xmin = Math.Min(c.xmin, p[0]);
			c.xmax = Math.Max(c.xmax, p[0]);
			c.ymin = Math.Min(c.ymin, p[1]);
			c.ymax = Math.Max(c.ymax, p[1]);
		}

		private static bool IsZero(double a, double b)
		{
			return Math.Abs(a - b) < Epsilon;
		}

		private static uint SETBITS(VNODE n, uint mask, uint s)
		{
			return ((n.Flags & ~mask) | ((s) & mask));
		}

		private static uint GETBITS(PLINE n, uint mask)
		{
			return n.Flags & mask;
		}
	}
}
