/*
 * Base for objects that collide against the TileManager's tile grid. Start takes collider2D from
 * the GameObject if it is unassigned, then calls the Init hook that subclasses override. m fetches
 * the TileManager once and caches it. Tiles and Indices collect the cells under the padded
 * collider bounds, and Collide tests a candidate position without moving anything.
 */
using UnityEngine;

public class Rollider : MonoBehaviour {
    public Collider2D collider2D;
	void Start() {
        if(this.collider2D == null)
        {
            this.collider2D = this.GetComponent<Collider2D>();
        }
	    Init();
	}
    protected virtual void Init() { }
	void Update() {
	}
    TileManager _m;
    public TileManager m {get{
        if(_m != null) return _m;
        return _m = TileManager.Get();
    }}
    
    /// <summary>
    /// pad is moved inward from every side, so positive values shrink the scanned area. Results are
    /// stored row by row from the low corner at index (y - A.Y) * width + (x - A.X).
    /// </summary>
    protected Tile[] Tiles(Vector2 pad)
    {
        var bounds = GetComponent<Collider2D>().bounds;
        var minX = bounds.min.x + pad.x;
        var minY = bounds.min.y + pad.y;
        var maxX = bounds.max.x - pad.x;
        var maxY = bounds.max.y - pad.y;
        var A = new Coord(minX, minY);
        var B = new Coord(maxX, maxY);
        var size = B - A + Coord.NE;
        var arr = new Tile[size.X * size.Y];
        var C = new Coord();
        for(C.X = A.X; C.X <= B.X; C.X++)
            for(C.Y = A.Y; C.Y <= B.Y; C.Y++)
            {
                Tile tile = m.getActive(C);
                Coord local = C - A;
                arr[local.Y * size.X + local.X] = tile;
            }
        return arr;
    }
    /// <summary>
    /// Same scan and layout as Tiles, but stores m.getIndex for each cell.
    /// </summary>
    protected int[] Indices(Vector2 pad)
    {
        var bounds = GetComponent<Collider2D>().bounds;
        var minX = bounds.min.x + pad.x;
        var minY = bounds.min.y + pad.y;
        var maxX = bounds.max.x - pad.x;
        var maxY = bounds.max.y - pad.y;
        var A = new Coord(minX, minY);
        var B = new Coord(maxX, maxY);
        var size = B - A + Coord.NE;
        var arr = new int[size.X * size.Y];
        var C = new Coord();
        for(C.X = A.X; C.X <= B.X; C.X++)
            for(C.Y = A.Y; C.Y <= B.Y; C.Y++)
            {
                int ind = m.getIndex(C);
                Coord local = C - A;
                arr[local.Y * size.X + local.X] = ind;
            }
        return arr;
    }
    /// <summary>
    /// The bounds are shifted by pos minus the current position to test pos. Returns a mask with
    /// bit Angle set for each solid tile the box reaches. interactions is only OR-ed into, so bits
    /// it already holds stay set.
    /// </summary>
    protected int Collide(Vector3 pos, int events, ref int interactions)
    {
        var offset = (pos - transform.position);
        var bounds = this.collider2D.bounds;
        bounds.center += offset;
        var xMin = bounds.min.x;
        var yMin = bounds.min.y;
        var xMax = bounds.max.x;
        var yMax = bounds.max.y;
        var A = new Coord(xMin, yMin);
        var B = new Coord(xMax, yMax);
        int slopes = 0;
        var coords = new Coord();
        for(coords.X = A.X; coords.X <= B.X; coords.X++)
            for(coords.Y = A.Y; coords.Y <= B.Y; coords.Y++)
            {
                Tile tile = m.getActive(coords);
                var type = m.palette.types[tile.Sprite];
                
                // Tiles with Interaction 1 always count in interior rows. In the bottom row they
                // count only if the box contains the tile centre, and in the top row only if it
                // contains the point 0.1 above the tile base. Every other interaction counts
                // anywhere. The & 31 keeps the shift within 0–31.
                if(type.Interaction != 1 || coords.Y != A.Y && coords.Y != B.Y ||
                    coords.Y == A.Y && bounds.Contains(new Vector3(coords.X + 0.5f, coords.Y + 0.5f)) ||
                    coords.Y == B.Y && bounds.Contains(new Vector3(coords.X + 0.5f, coords.Y + 0.1f)))
                        interactions |= 1 << (type.Interaction & 31);
                
                if(type.Solid)
                {
                    // Angle 0 counts on any overlap. Angles 1–4 test the box corner (xMax,yMin),
                    // (xMin,yMin), (xMin,yMax) or (xMax,yMax) against the tile's diagonal, plus
                    // overlap on the other sides. E.g. Angle 1 at tile (3,2) with xMin 2.2, xMax
                    // 3.4, yMin 2.3, yMax 3: 0.4 >= 0.3, 2.2 < 4 and 3 >= 2, so bit 2 is set.
                    if(type.Angle == 0 ||
                    type.Angle == 1 &&  xMax-coords.X >=  yMin-coords.Y && xMin < coords.X+1 && yMax >= coords.Y ||
                    type.Angle == 2 && xMin-coords.X <  -(yMin-(coords.Y+1)) && xMax >= coords.X && yMax >= coords.Y ||
                    type.Angle == 3 && xMin-coords.X <  yMax-coords.Y && xMax >= coords.X && yMin <coords.Y+1 ||
                    type.Angle == 4 &&  xMax-coords.X >= -(yMax-(coords.Y+1))&& xMin < coords.X+1 && yMin <coords.Y+1)
                            slopes |= (1 << (type.Angle & 31));
                }
            }
        return slopes;
    }
}
