/*
 * Walks along a polyline, or along a straight ray when built from a start and a direction,
 * producing a position and a reversed heading for each step. State carries across calls: the
 * current segment, how much of it is left, and the distance consumed in free mode. StepBy advances
 * cumulatively, while StepTo places its pose at the middle of the stretch it consumes. At the last
 * point the walk either ends, returning null, or continues straight along the final segment's
 * direction when continuePastEnd is set.
 */
using System.Collections.Generic;
using AldaLix;

namespace App.Model2;

internal class PathWalker
{
	public struct PathPose
	{
		private readonly Vector3 position;

		private readonly Vector3 direction;

		public PathPose(Vector3 position, Vector3 direction)
		{
			this.position = position;
			this.direction = direction;
		}

		public readonly Vector3 GetPosition()
		{
			return position;
		}

		public readonly Vector3 GetDirection()
		{
			return direction;
		}

		public Quaternion GetOrientation()
		{
			return Quaternion.UprightOrientationFromDirection(GetDirection());
		}
	}

	private int segmentIndex;

	/// <summary>
	/// This stays infinite while there is no list, so the segment loops in StepBy and StepTo never
	/// start and never read the null list.
	/// </summary>
	private double remainingSegmentLength = double.PositiveInfinity;

	/// <summary>
	/// Grows by every consumed distance, but only places poses once the list is dropped; it is
	/// reset to zero at that moment, so it counts from the final point.
	/// </summary>
	private double freeDistance;

	private double segmentLength = double.PositiveInfinity;

	private Vector3 direction = Vector3.UNIT_X;

	private List<Vector3> points;

	private Vector3 segmentStart = Vector3.ZERO;

	private readonly bool continuePastEnd;

	public PathWalker(List<Vector3> points, bool continuePastEnd = false)
		: this(points, Vector3.ZERO, Vector3.UNIT_X, continuePastEnd)
	{
	}

	public PathWalker(Vector3 start, Vector3 direction, bool continuePastEnd = false)
		: this(null, start, direction, continuePastEnd)
	{
	}

	/// <summary>
	/// With a list, the walk starts at index -1 with nothing remaining and advances once to load
	/// the first segment, which replaces the start and direction arguments when the list has at
	/// least two points.
	/// </summary>
	private PathWalker(List<Vector3> points, Vector3 start, Vector3 direction, bool continuePastEnd = false)
	{
		this.points = points;
		segmentStart = start;
		this.direction = direction.NormalisedCopy;
		this.continuePastEnd = continuePastEnd;
		segmentIndex = 0;
		remainingSegmentLength = double.PositiveInfinity;
		segmentLength = double.PositiveInfinity;
		freeDistance = 0.0;
		if (this.points != null)
		{
			remainingSegmentLength = 0.0;
			segmentIndex = -1;
			MoveToNextSegment();
		}
	}

	/// <summary>
	/// Moving past the last segment only increments the index and leaves the old segment's values
	/// in place; CreatePose recognises the end by the index alone.
	/// </summary>
	private void MoveToNextSegment()
	{
		segmentIndex++;
		if (segmentIndex < points.Count - 1)
		{
			remainingSegmentLength = (points[segmentIndex + 1] - points[segmentIndex]).Length;
			segmentLength = remainingSegmentLength;
			direction = (points[segmentIndex + 1] - points[segmentIndex]).NormalisedCopy;
			segmentStart = points[segmentIndex];
		}
	}

	/// <summary>
	/// Leftover lengths carry over: for points (0,0,0), (10,0,0), (10,5,0), StepBy(4) gives (4,0,0)
	/// with 6 left, then StepBy(8) subtracts those 6, moves to the second segment and gives
	/// (10,2,0) with 3 left.
	/// </summary>
	public PathPose? StepBy(double distance)
	{
		double remaining = distance;
		while (remainingSegmentLength < remaining && segmentIndex < points.Count - 1)
		{
			remaining -= remainingSegmentLength;
			MoveToNextSegment();
		}
		return CreatePose(distance, remaining, remaining);
	}

	/// <summary>
	/// Unlike StepBy, skipping a segment does not subtract its length; the loop stops at the first
	/// segment with at least distance left, or at the end.
	/// </summary>
	public PathPose? StepTo(double distance)
	{
		while (remainingSegmentLength < distance && segmentIndex < points.Count - 1)
		{
			MoveToNextSegment();
		}
		return CreatePose(distance, distance / 2.0, distance);
	}

	private PathPose? CreatePose(double distance, double offset, double consumed)
	{
		// An index at the last point means the list ran out; with 3 left on the final segment,
		// StepBy(5) passes it and, with continuePastEnd, yields the last point plus 2 along the
		// final direction.
		if (points != null && segmentIndex >= points.Count - 1)
		{
			if (continuePastEnd)
			{
				remainingSegmentLength = double.PositiveInfinity;
				segmentLength = double.PositiveInfinity;
				freeDistance = 0.0;
				direction = (points[points.Count - 1] - points[points.Count - 2]).NormalisedCopy;
				segmentStart = points[points.Count - 1];
				// Dropping the list switches to free mode, where later positions are measured from
				// the final point by freeDistance.
				points = null;
			}
			else
			{
				return default(PathPose?);
			}
		}
		double traveled = freeDistance;
		if (points != null)
		{
			traveled = segmentLength - remainingSegmentLength;
		}
		Vector3 position = segmentStart + direction * (traveled + offset);
		// The returned heading points back against the direction of travel.
		Vector3 heading = -direction.NormalisedCopy;
		if (points != null)
		{
			remainingSegmentLength -= consumed;
		}
		freeDistance += consumed;
		return new PathPose(position, heading);
	}
}
