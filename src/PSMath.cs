/*
 * Geometry helpers for distances and closest points to segments, polylines, arcs and discs. Arcs
 * and discs become 60-point polylines, so all these queries end in DistancePointToLine, which
 * first drops Y while an IgnoreY scope is open. The polyline methods also record the index of the
 * nearest segment in a shared static field.
 */
using UnityEngine;

public static class PSMath {

    public class PSMathIgnoreYHelper : System.IDisposable {
        public PSMathIgnoreYHelper() {
            ignoreY = true;
        }

        public void Dispose() {
            ignoreY = false;
        }
    }

    /// <summary>
    /// Shared static state: while true, distance queries flatten Y to 0. Any helper's Dispose sets
    /// it back to false, even if another scope is still open.
    /// </summary>
    private static bool ignoreY = false;

    public static System.IDisposable IgnoreY {
        get {
            return new PSMathIgnoreYHelper();
        }
    }

    public static float PointOnLineParameter(Vector3 point, Vector3 linePoint, Vector3 lineDirection) {
        // Unclamped line parameter. Example: point (2,0,0), linePoint origin and direction (4,0,0)
        // give 8 / 16 = 0.5. A zero direction divides by zero.
        return Vector3.Dot(lineDirection, point - linePoint) / lineDirection.sqrMagnitude;
    }

    public static Vector3 ProjectPointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd, out float parameter) {

        Vector3 toPoint = point - lineStart;

        Vector3 line = lineEnd - lineStart;

        float magnitude = line.magnitude;
        Vector3 direction = line;

        // A near-zero segment keeps direction unnormalized; the clamp then sends the point to lineStart.
        if (magnitude > 1e-06f) {
            direction = direction / magnitude;
        }

        float distanceAlongLine = Vector3.Dot(direction, toPoint);
        // Example: segment (0,0,0)-(2,0,0) and point (3,1,0) give a dot of 3, clamped to 2, so the
        // result is (2,0,0) with parameter 1.
        distanceAlongLine = Mathf.Clamp(distanceAlongLine, 0f, magnitude);
        // parameter is 0..1 along the segment, and 0 for a zero-length one.
        parameter = magnitude > 0f ? distanceAlongLine / magnitude : 0f;
        return lineStart + direction * distanceAlongLine;
    }

    public static Vector3 ProjectPointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd) {
        float d;
        return ProjectPointLine(point, lineStart, lineEnd, out d);
    }
    
    public static float DistancePointToLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd, out float parameter) {
        // Vector3 is a struct, so zeroing Y changes only these local copies, not the caller's
        // values.
        if (ignoreY) {
            point.y = 0;
            lineStart.y = 0;
            lineEnd.y = 0;
        }

        return Vector3.Magnitude(ProjectPointLine(point, lineStart, lineEnd, out parameter) - point);
    }

    public static float DistancePointToLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd) {
        if (ignoreY) {
            point.y = 0;
            lineStart.y = 0;
            lineEnd.y = 0;
        }

        return Vector3.Magnitude(ProjectPointLine(point, lineStart, lineEnd) - point);
    }  

	public static float DistancePointToDisc(Vector3 point, Vector3 center, Vector3 normal, float radius) {

		Vector3 from = Vector3.Cross(normal, Vector3.up);
        
        // A normal near the Y axis makes the cross with up too short to use as a start direction,
        // so the right axis is used instead.
        if (from.sqrMagnitude < 0.001f) {
			from = Vector3.Cross(normal, Vector3.right);
		}
		
		return DistancePointToArc(point, center, normal, from, 360f, radius);
	}

	public static Vector3 ClosestPointToDisc(Vector3 point, Vector3 center, Vector3 normal, float radius) {

		Vector3 from = Vector3.Cross(normal, Vector3.up);
		
		if (from.sqrMagnitude < 0.001f) {
			from = Vector3.Cross(normal, Vector3.right);
		}
		
		return ClosestPointToArc(point, center, normal, from, 360f, radius);
	}

    internal static void SetDiscSectionPoints (Vector3[] dest, int count, Vector3 center, Vector3 normal, Vector3 from, float angle, float radius) {
		from.Normalize();
		// Dividing by count - 1 puts the last point exactly at angle. For 360 degrees and 60
		// points the step is about 6.1 degrees, and the last point lands back on the first,
		// closing the loop.
		Quaternion rotation = Quaternion.AngleAxis(angle / (count - 1), normal);
		Vector3 vector = from * radius;
		for (int i = 0; i < count; i++) {
			dest[i] = center + vector;
			vector = rotation * vector;
		}
	}

	public static float DistancePointToArc(Vector3 point, Vector3 center, Vector3 normal, Vector3 from, float angle, float radius) {

		// The result is the distance to 59 chords, which lie slightly inside the true circle.
		Vector3[] polyLine = new Vector3[60];
		SetDiscSectionPoints(polyLine, 60, center, normal, from, angle, radius);
		return DistancePointToPolyLine(point, polyLine);
	}

	public static Vector3 ClosestPointToArc(Vector3 point, Vector3 center, Vector3 normal, Vector3 from, float angle, float radius) {
		Vector3[] polyLine = new Vector3[60];
		SetDiscSectionPoints(polyLine, 60, center, normal, from, angle, radius);
		return ClosestPointToPolyLine(point, polyLine);
	}

    /// <summary>
    /// The start index i of the nearest segment (points i, i+1) from the last polyline query.
    /// </summary>
    public static int lastPolyPointIndex = 0;

	public static float DistancePointToPolyLine(Vector3 point, params Vector3[] points) {
		float d = DistancePointToLine(point, points[0], points[1]);

        lastPolyPointIndex = 0;

		// Needs at least two points. Only a strictly smaller distance replaces the current best,
		// so on ties the earlier segment wins.
		for (int i = 2; i < points.Length; i++) {
            float d2 = DistancePointToLine(point, points[i - 1], points[i]);
			if (d2 < d) {
				d = d2;
                lastPolyPointIndex = i - 1;
			}
		}
		return d;
	}

	public static Vector3 ClosestPointToPolyLine(Vector3 point, params Vector3[] vertices) {
		
		float p;
		
		float d = DistancePointToLine(point, vertices[0], vertices[1], out p);

		int finalIndex = 0;

		for (int i = 2; i < vertices.Length; i++) {
			float p2;
			float d2 = DistancePointToLine(point, vertices[i - 1], vertices[i], out p2);
			if (d2 < d) {
				d = d2;
				p = p2;
				finalIndex = i - 1;

            }
		}

        lastPolyPointIndex = finalIndex;

		Vector3 zero = vertices [finalIndex];
		Vector3 one = vertices [finalIndex + 1];

		// Under IgnoreY, p comes from the flattened segment, but the interpolation uses the
		// original vertices, so the result keeps their Y.
		return Vector3.Lerp (zero, one, p);
	}
}
