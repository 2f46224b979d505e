/*
 * Packs replay data into compact binary form with BinaryWriter and unpacks it with BinaryReader.
 * Each Write or Encode method has a Read or Decode partner that must consume the same bytes in the
 * same order with the same flags. Scalars go out as raw floats or as 16-bit fixed point, and
 * quaternions are flipped to a non-negative w, stored without w, and get w rebuilt on read. Track
 * encoders write a small float header of bounds followed by 16-bit offsets per sample, with
 * positions and timestamps stored relative to a straight line between the first and last sample.
 * The track encoders never write a count, so their readers take the timestamp array or count as an
 * argument.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class ReplayFunctions
{

    /// <summary>
    /// RigidBodyRecordingStream picks its position blend by this value during playback.
    /// </summary>
    public enum InterpolateMode {
        Lerp,
        Parabolic,
        Spline
    };

    /// <summary>
    /// Blends the two positions linearly by t, e.g. t = 0.25 between (0,0,0) and (4,0,0) gives
    /// (1,0,0); the result depends only on the positions and t.
    /// </summary>
    public static Vector3 ParabolicInterpolate( Vector3 position0, Vector3 velocity0, Vector3 position1, Vector3 velocity1, float t, float frametime )
    {
        return Vector3.Lerp( position0, position1, t );
    }

    /// <summary>
    /// Gives the same linear blend as ParabolicInterpolate; the recording stream calls this
    /// overload for Spline mode.
    /// </summary>
    public static Vector3 Interpolate( Vector3 position0, Vector3 velocity0, Vector3 position1, Vector3 velocity1, float t, float frametime )
    {
        return Vector3.Lerp( position0, position1, t );
    }

    /// <summary>
    /// Rotation blend used on every velocity-enabled playback frame; Unity's Quaternion.Lerp clamps
    /// t and normalizes the result, so it stays a valid rotation.
    /// </summary>
    public static Quaternion Interpolate( Quaternion rotation0, Vector3 velocity0, Quaternion rotation1, Vector3 velocity1, float t, float frametime )
    {
        return Quaternion.Lerp( rotation0, rotation1, t );
    }


    /// <summary>
    /// Writes 12 bytes as three raw floats, or 6 bytes as three unsigned 16-bit fractions when
    /// crushed; crushed components are expected in [0, 1), which the boxed overload below arranges.
    /// </summary>
    public static void WriteVector3( Vector3 v, BinaryWriter bin, bool crushed = false )
    {
        if ( !crushed )
        {
            bin.Write( v.x );
            bin.Write( v.y );
            bin.Write( v.z );
        }
        else
        {
            WriteUnsignedFixedPoint( v.x, bin );
            WriteUnsignedFixedPoint( v.y, bin );
            WriteUnsignedFixedPoint( v.z, bin );
        }
    }

    /// <summary>
    /// Must be called with the same crushed flag the data was written with, since the two layouts
    /// differ in size and nothing in the stream tells them apart.
    /// </summary>
    public static Vector3 ReadVector3(BinaryReader bin, bool crushed = false )
    {
        Vector3 v;
        if ( !crushed )
        {
            v.x = bin.ReadSingle();
            v.y = bin.ReadSingle();
            v.z = bin.ReadSingle();
        }
        else
        {
            v.x = ReadUnsignedFixedPoint( bin );
            v.y = ReadUnsignedFixedPoint( bin );
            v.z = ReadUnsignedFixedPoint( bin );
        }
        return v;
    }

    public static void WriteVector3( Vector3 v, Vector3 min, Vector3 max, BinaryWriter bin)
    {
        for (int i = 0; i < 3; i++) {
            // Maps each component into [0, 1) relative to the given box, e.g. 5 in [0, 10] becomes
            // 0.5, and the max bound lands on the top fixed-point step. A zero-width axis divides by zero.
            v[i] = Mathf.Min( (v[i] - min[i]) / (max[i] - min[i]), 1f - UnsignedEpsilon );
        }
        WriteVector3( v, bin, true );
    }

    /// <summary>
    /// Reverses the box mapping, so a stored 0.5 in [0, 10] comes back as 5, with at most 1/65536
    /// of the box width lost to truncation.
    /// </summary>
    public static Vector3 ReadVector3(BinaryReader bin, Vector3 min, Vector3 max)
    {
        Vector3 v = ReadVector3( bin, true );
        for (int i = 0; i < 3; i++) {
            v[i] = v[i] * (max[i] - min[i]) + min[i];
        }
        return v;
    }

    /// <summary>
    /// Step size of the signed 15-bit fraction format; UnsignedEpsilon is derived from it, so
    /// changing it changes the unsigned format too.
    /// </summary>
    private static float Epsilon = 1f / 32768f;
    
    /// <summary>
    /// Signed fixed point with 15 fractional bits: 0.5 is written as 16384. Values are clamped to a
    /// short's range, so 1 (full right steering) is written as 32767 and reads back as 1 - 1/32768.
    /// </summary>
    public static void WriteFixedPoint( float v, BinaryWriter bin )
    {
        v = v * 32768;
        bin.Write( (short)Mathf.Clamp( v, short.MinValue, short.MaxValue ) );
    }

    /// <summary>
    /// The stored short is sign-extended before scaling, so -16384 reads back as -0.5.
    /// </summary>
    public static float ReadFixedPoint( BinaryReader bin )
    {
        return (float) ((int)bin.ReadInt16() * Epsilon);
    }

    /// <summary>
    /// Step size of the unsigned format, 1/65536; static initializers run in declaration order, so
    /// Epsilon is already set when this is computed.
    /// </summary>
    private static float UnsignedEpsilon = Epsilon / 2;

    /// <summary>
    /// Stores v in [0, 1) as a 16-bit fraction, truncating toward zero: 0.25 becomes 16384 and
    /// 0.99999 becomes 65535.
    /// </summary>
    public static void WriteUnsignedFixedPoint( float v, BinaryWriter bin )
    {
        v = v * 65536;
        bin.Write( (ushort)v );
    }

    public static float ReadUnsignedFixedPoint( BinaryReader bin )
    {
        return (float) (bin.ReadUInt16() * UnsignedEpsilon);
    }

    /// <summary>
    /// Reduces a unit quaternion to x, y, z. Because q and -q describe the same rotation, flipping
    /// all four parts when w is negative keeps w non-negative, which FixedToQuaternion relies on
    /// when it rebuilds w as a positive square root.
    /// </summary>
    public static Vector3 QuaternionToFixed( Quaternion q )
    {
        float x = q.x;
        float y = q.y;
        float z = q.z;
        float w = q.w;
        if ( w < 0 )
        {
            w = -w;
            x = -x;
            y = -y;
            z = -z;
        }
        return new Vector3( x, y, z );
    }

    /// <summary>
    /// Rebuilds w from the unit-length rule w² = 1 - x² - y² - z², e.g. (0, 0, 0.6) gives w = 0.8.
    /// Storage rounding can push the sum of squares past 1, so a negative remainder becomes w = 0
    /// instead of a square root of a negative number; the result is not renormalized.
    /// </summary>
    public static Quaternion FixedToQuaternion(  Vector3 v )
    {
        float w;
        float len = 1 - v.x * v.x - v.y * v.y - v.z * v.z;

        if (len < 0) {
            w = 0;
        } else {
            w = Mathf.Sqrt (len);
        }
        return new Quaternion( v.x, v.y, v.z, w );
    }

    /// <summary>
    /// compress takes priority and writes only x, y, z, with bFixedPoint choosing crushed or raw
    /// floats. Otherwise all four parts go out as signed fixed point (8 bytes) or raw floats (16
    /// bytes). The reader must pass the same two flags.
    /// </summary>
    public static void WriteQuaternion( Quaternion q, BinaryWriter bin, bool bFixedPoint = true, bool compress = true )
    {
        if (compress) {
            WriteVector3( QuaternionToFixed( q ), bin, bFixedPoint );
        }
        else if ( bFixedPoint )
        {
            WriteFixedPoint( q.x, bin );
            WriteFixedPoint( q.y, bin );
            WriteFixedPoint( q.z, bin );
            WriteFixedPoint( q.w, bin );
        }
        else
        {
            bin.Write( q.x );
            bin.Write( q.y );
            bin.Write( q.z );
            bin.Write( q.w );
        }
    }

    /// <summary>
    /// Mirrors WriteQuaternion branch for branch; only the compressed path rebuilds w, and the
    /// four-component paths return the stored values without normalizing.
    /// </summary>
    public static Quaternion ReadQuaternion( BinaryReader bin, bool bFixedPoint = true, bool compress = true )
    {
        Quaternion q;
        if (compress) {
            q = FixedToQuaternion( ReadVector3( bin, bFixedPoint ) );
        }
        else if ( bFixedPoint )
        {
            float x = ReadFixedPoint( bin );
            float y = ReadFixedPoint( bin );
            float z = ReadFixedPoint( bin );
            float w = ReadFixedPoint( bin );
            q = new Quaternion( x, y, z, w );
        }
        else
        {
            float x = bin.ReadSingle();
            float y = bin.ReadSingle();
            float z = bin.ReadSingle();
            float w = bin.ReadSingle();
            q = new Quaternion( x, y, z, w );
        }
        return q;
    }

    /// <summary>
    /// Every list writer puts a 16-bit count first, so lists are limited to 65535 items;
    /// Convert.ToSByte throws OverflowException for values outside -128..127 rather than wrapping
    /// them.
    /// </summary>
    public static void WriteInt8List(List<int> items, BinaryWriter bin) {
		bin.Write((ushort)items.Count);
		for(int i = 0; i < items.Count; i++) {
			bin.Write(System.Convert.ToSByte(items[i]));
		}
	}

	/// <summary>
	/// Every list reader appends to the given list rather than replacing it, and sets Capacity to
	/// the stored count first, which throws if the list already holds more items; pass an empty
	/// list.
	/// </summary>
	public static void ReadInt8List(List<int> items, BinaryReader bin) {
		int c = (int)bin.ReadUInt16();
		items.Capacity = c;
		for(int i = 0; i < c; i++) {
			items.Add(bin.ReadSByte());
		}
	}

	/// <summary>
	/// Convert.ToByte throws OverflowException when the ushort value exceeds 255.
	/// </summary>
	public static void WriteUInt8List(List<int> items, BinaryWriter bin) {
		bin.Write((ushort)items.Count);
		for(int i = 0; i < items.Count; i++) {
			bin.Write(System.Convert.ToByte((ushort)items[i]));
		}
	}

	public static void ReadUInt8List(List<int> items, BinaryReader bin) {
		int c = (int)bin.ReadUInt16();
		items.Capacity = c;
		for(int i = 0; i < c; i++) {
			items.Add(System.Convert.ToUInt16(bin.ReadByte()));
		}
	}

	/// <summary>
	/// The cast truncates to 16 bits without a range check, e.g. 40000 is written as -25536.
	/// </summary>
	public static void WriteInt16List(List<int> items, BinaryWriter bin) {
		bin.Write((ushort)items.Count);
		for(int i = 0; i < items.Count; i++) {
			bin.Write((short)items[i]);
		}
	}

	public static void ReadInt16List(List<int> items, BinaryReader bin) {
		int c = (int)bin.ReadUInt16();
		items.Capacity = c;
		for(int i = 0; i < c; i++) {
			items.Add(bin.ReadInt16());
		}
	}

	public static void WriteUInt16List(List<int> items, BinaryWriter bin) {
		bin.Write((ushort)items.Count);
		for(int i = 0; i < items.Count; i++) {
			bin.Write((ushort)items[i]);
		}
	}

	public static void ReadUInt16List(List<int> items, BinaryReader bin) {
		int c = (int)bin.ReadUInt16();
		items.Capacity = c;
		for(int i = 0; i < c; i++) {
			items.Add(bin.ReadUInt16());
		}
	}

	public static void WriteInt32List(List<int> items, BinaryWriter bin) {
		bin.Write((ushort)items.Count);
		for(int i = 0; i < items.Count; i++) {
			bin.Write(items[i]);
		}
	}

	public static void ReadInt32List(List<int> items, BinaryReader bin) {
		int c = (int)bin.ReadUInt16();
		items.Capacity = c;
		for(int i = 0; i < c; i++) {
			items.Add(bin.ReadInt32());
		}
	}

	public static void WriteFloatList(List<float> items, BinaryWriter bin) {
		bin.Write((ushort)items.Count);
		for(int i = 0; i < items.Count; i++) {
			bin.Write(items[i]);
		}
	}

	public static void ReadFloatList(List<float> items, BinaryReader bin) {
		int c = (int)bin.ReadUInt16();
		items.Capacity = c;
		for(int i = 0; i < c; i++) {
			items.Add(bin.ReadSingle());
		}
	}

    /// <summary>
    /// Each item takes 2 bytes in the signed fixed-point format, so items belong in [-1, 1); larger
    /// magnitudes are clamped.
    /// </summary>
    public static void WriteFixedPointList(List<float> items, BinaryWriter bin) {
		bin.Write((ushort)items.Count);
		for(int i = 0; i < items.Count; i++) {
			WriteFixedPoint(items[i], bin);
		}
	}

	public static void ReadFixedPointList(List<float> items, BinaryReader bin) {
		int c = (int)bin.ReadUInt16();
		items.Capacity = c;
		for(int i = 0; i < c; i++) {
			items.Add(ReadFixedPoint(bin));
		}
	}

    /// <summary>
    /// Packs one rotation and one angular velocity into 9 bytes made of six 12-bit fields. Rotation
    /// x, y, z, flipped to a non-negative w, map from [-1, 1] onto 1..4095 with 2048 as zero, so
    /// 0.5 becomes 3071 and reads back as about 0.49976.
    /// </summary>
    public static void EncodeRotAndAngVel( BinaryWriter bin, Quaternion rot, Vector3 angVel, Vector3 minAngVel, Vector3 maxAngVel )
    {
        var r = new float[]{ rot.x, rot.y, rot.z };
        if (rot.w < 0)
        {
            for (int i = 0; i < 3; i++)
            {
                r[i] = -r[i];
            }
        }
        // Normalizes each angular-velocity component into [0, 1] against the caller's box before
        // it is scaled to 0..4095.
        for (int i = 0; i < 3; i++)
        {
            angVel[i] = (angVel[i] - minAngVel[i]) / (maxAngVel[i] - minAngVel[i]);
        }

        // Word 0 holds rotation x in bits 0-11 and y in bits 12-23, word 1 holds z and angular x,
        // and word 2 holds angular y and z.
        var x = new uint[3];
        x[0] = (uint)(r[0] * 2047 + 2048);
        x[0] |= (uint)(r[1] * 2047 + 2048) << 12;
        x[1] = (uint)(r[2] * 2047 + 2048);
        x[1] |= (uint)(angVel[0] * 4095) << 12;
        x[2] = (uint)(angVel[1] * 4095);
        x[2] |= (uint)(angVel[2] * 4095) << 12;

        // Each 24-bit word goes out as three bytes, least significant first.
        var b = new byte[9];
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                b[3 * i + j] = (byte)((x[i] >> (j*8)) & 0xFF);
            }
        }
        bin.Write(b);
    }

    /// <summary>
    /// Consumes exactly 9 bytes and needs the same min and max box the encoder used, since the box
    /// is not part of the block.
    /// </summary>
    public static void DecodeRotAndAngVel( BinaryReader bin, out Quaternion rot, out Vector3 angVel, Vector3 minAngVel, Vector3 maxAngVel )
    {
        angVel = Vector3.zero;
        var b = bin.ReadBytes(9);
        var x = new uint[3];
        for (int i = 0; i < 3; i++)
        {
            x[i] = (uint)(b[3 * i] | (b[3 * i + 1] << 8) | (b[3 * i + 2] << 16));
        }

        var r = new float[4];
        r[0] = ((int)(x[0] & 0xFFF) - 2048) / 2047f;
        r[1] = ((int)((x[0] >> 12) & 0xFFF) - 2048) / 2047f;
        r[2] = ((int)(x[1] & 0xFFF) - 2048) / 2047f;
        angVel[0] = (int)((x[1] >> 12) & 0xFFF) / 4095f;
        angVel[1] = (int)((x[2]) & 0xFFF) / 4095f;
        angVel[2] = (int)((x[2] >> 12) & 0xFFF) / 4095f;
        // Rebuilds w the same way FixedToQuaternion does, taking a negative remainder as 0.
        float len = 1 - r[0] * r[0] - r[1] * r[1] - r[2] * r[2];
        if (len < 0) {
            r[3] = 0;
        } else {
            r[3] = Mathf.Sqrt( len );
        }
        rot = new Quaternion(r[0], r[1], r[2], r[3]);

        // Maps 0..1 back into the box: with min -4 and max 4, a stored 2048 gives 2048/4095 ≈
        // 0.5001 and an angular speed of about 0.001.
        for (int i = 0; i < 3; i++)
        {
            angVel[i] = minAngVel[i] + (maxAngVel[i] - minAngVel[i]) * angVel[i];
        }
    }

    /// <summary>
    /// Stores a position track as offsets from the straight line joining the first and last
    /// positions, placed by each sample's fraction of the total time. It needs at least two samples
    /// whose first and last timestamps differ, since that fraction divides by the duration.
    /// </summary>
    public static void EncodePositions( BinaryWriter bin, float[] timestamps, Vector3[] positions )
    {
        var len = positions.Length;
        var last = len - 1;
        var duration = timestamps[last] - timestamps[0];

        // The offset range starts at zero and the endpoints lie exactly on the line, so the range
        // always includes zero.
        var minOffset = Vector3.zero;
        var maxOffset = Vector3.zero;
        for (int i = 0; i < len; i++)
        {
            var t = (timestamps[i] - timestamps[0]) / duration;
            var line = Vector3.Lerp(positions[0], positions[last], t);
            var offset = positions[i] - line;
            MinMax(ref minOffset, ref maxOffset, offset);
        }

        var lowerBound = positions[0] + minOffset;
        var upperBound = positions[last] + minOffset;
        var boundSize = maxOffset - minOffset;
        var scale = new Vector3(65535 / boundSize.x, 65535 / boundSize.y, 65535 / boundSize.z);

        // The header is 36 bytes of raw floats, followed by 6 bytes per sample; the sample count
        // is not written.
        WriteVector3( lowerBound, bin, false );
        WriteVector3( upperBound, bin, false );
        WriteVector3( boundSize, bin, false );

        for (int i = 0; i < len; i++)
        {
            var t = (timestamps[i] - timestamps[0]) / duration;
            var intercept = Vector3.Lerp(lowerBound, upperBound, t);
            var relative = Vector3.Scale(positions[i] - intercept, scale);
            for (int j = 0; j < 3; j++)
            {
                // The cast truncates, so each component can lose up to boundSize/65535.
                bin.Write((ushort)relative[j]);
            }
        }
    }

    /// <summary>
    /// Needs the encoder's timestamps, because they set both the sample count and where each sample
    /// sits along the line.
    /// </summary>
    public static Vector3[] DecodePositions( BinaryReader bin, float[] timestamps )
    {
        var len = timestamps.Length;
        var last = len - 1;
        var duration = timestamps[last] - timestamps[0];

        var lowerBound = ReadVector3( bin, false );
        var upperBound = ReadVector3( bin, false );
        // The third header vector is the range size, and dividing by 65535 turns it into the size
        // of one step, undoing the encoder's scale.
        var scale = ReadVector3( bin, false ) / 65535f;

        var positions = new Vector3[len];
        for (int i = 0; i < len; i++)
        {
            var t = (timestamps[i] - timestamps[0]) / duration;
            var intercept = Vector3.Lerp(lowerBound, upperBound, t);
            var relative = Vector3.zero;
            for (int j = 0; j < 3; j++)
            {
                relative[j] = bin.ReadUInt16();
            }
            positions[i] = intercept + Vector3.Scale(relative, scale);
        }
        return positions;
    }

    /// <summary>
    /// Sends the flipped x, y, z of each rotation through the position track encoder, so rotations
    /// get the same line-plus-offset layout and have w rebuilt on decode.
    /// </summary>
    public static void EncodeRotations( BinaryWriter bin, float[] timestamps, Quaternion[] rotations )
    {
        var q = new Vector3[rotations.Length];
        for (int i = 0; i < rotations.Length; i++)
        {
            q[i] = QuaternionToFixed(rotations[i]);
        }
        EncodePositions( bin, timestamps, q );
    }

    public static Quaternion[] DecodeRotations( BinaryReader bin, float[] timestamps )
    {
        var v = DecodePositions( bin, timestamps );
        var q = new Quaternion[v.Length];

        for (int i = 0; i < q.Length; i++) {
            q[i] = FixedToQuaternion( v[i] );
        }
        return q;
    }

    /// <summary>
    /// Stores velocities against their own per-axis min and max, written as two raw vectors,
    /// followed by 6 bytes per sample; the decoder must be told the count.
    /// </summary>
    public static void EncodeVelocities( BinaryWriter bin, Vector3[] velocities )
    {
        var lowerBound = Vector3.one * float.MaxValue;
        var upperBound = Vector3.one * float.MinValue;

        foreach (var v in velocities)
        {
            MinMax(ref lowerBound, ref upperBound, v);
        }

        WriteVector3( lowerBound, bin, false );
        WriteVector3( upperBound, bin, false );

        // For an axis ranging from -2 to 2 the scale is 65535/4, so a velocity of 0 becomes 32767
        // and decodes to about -0.00003.
        var range = upperBound - lowerBound;
        Vector3 scale =  new Vector3(65535 / range.x, 65535 / range.y, 65535 / range.z);

        foreach (var v in velocities)
        {
            var normalized = Vector3.Scale(v - lowerBound, scale);
            bin.Write((ushort)normalized.x);
            bin.Write((ushort)normalized.y);
            bin.Write((ushort)normalized.z);
        }
    }

    public static Vector3[] DecodeVelocities( BinaryReader bin, int count )
    {
        Vector3 lowerBound = ReadVector3( bin, false );
        Vector3 upperBound = ReadVector3( bin, false );
        Vector3 scale = upperBound - lowerBound;
        scale.x /= 65535;
        scale.y /= 65535;
        scale.z /= 65535;
        var v = new Vector3[count];
        for (int i = 0; i < count; i++)
        {
            v[i].x = bin.ReadUInt16() * scale.x + lowerBound.x;
            v[i].y = bin.ReadUInt16() * scale.y + lowerBound.y;
            v[i].z = bin.ReadUInt16() * scale.z + lowerBound.z;
        }
        return v;
    }

    /// <summary>
    /// A single timestamp is written as one raw float; two or more are stored as deviations from an
    /// even grid between the first and last timestamp.
    /// </summary>
    public static void EncodeTimestamps( BinaryWriter bin, float[] timestamps )
    {
        if (timestamps.Length == 1) {
            bin.Write(timestamps[0]);
            return;
        }

        var len = timestamps.Length;
        var last = len - 1;

        var start = timestamps[0];
        var duration = timestamps[last] - start;
        float minPosition = 0;
        float maxPosition = 0;

        // Measures how far each timestamp strays from its evenly spaced grid time; both extremes
        // start at zero, and the first and last timestamps always deviate by zero.
        for (int i = 0; i < len; i++)
        {
            var expected = start + duration * ((float)i / last);
            var actual = timestamps[i] - expected;
            minPosition = Mathf.Min(minPosition, actual);
            maxPosition = Mathf.Max(maxPosition, actual);
        }
        
        // lowerBound shifts the grid start so every deviation becomes non-negative, and upperBound
        // holds the deviation range, not an absolute time. Times 0, 0.6, 1 against grid 0, 0.5, 1
        // give deviations 0, 0.1, 0, so lowerBound is 0, the range is 0.1, and the middle sample
        // stores 65535.
        var lowerBound = start + minPosition;
        var upperBound = maxPosition - minPosition;
        var scale = 65535 / upperBound;

        // Writes a 12-byte header and then 2 bytes per timestamp; the decoder reads the first
        // float as its grid start and must be given the count.
        bin.Write( lowerBound );
        bin.Write( duration );
        bin.Write( upperBound );

        for (int i = 0; i < len; i++)
        {
            var expected = lowerBound + duration * ((float)i / last);
            var relative = (timestamps[i] - expected) * scale;
            bin.Write( (ushort)relative );
        }
    }

    /// <summary>
    /// count must equal the encoded length, and a count of 1 pairs with the single raw-float
    /// layout.
    /// </summary>
    public static float[] DecodeTimestamps(BinaryReader bin, int count)
    {
        if (count == 1) {
            return new float[]{ bin.ReadSingle() };
        }

        var last = count - 1;

        var start = bin.ReadSingle();
        var duration = bin.ReadSingle();
        var boundSize = bin.ReadSingle() / 65535;
        var ts = new float[count];

        for (int i = 0; i < count; i++)
        {
            var expected = start + duration * ((float)i / last);
            ts[i] = expected + boundSize * bin.ReadUInt16();
        }
        return ts;
    }

    /// <summary>
    /// Widens min and max component by component to include v, so callers start from extreme
    /// values, or from zero to force zero into the range.
    /// </summary>
    public static void MinMax(ref Vector3 min, ref Vector3 max, Vector3 v)
    {
        min = Vector3.Min(min, v);
        max = Vector3.Max(max, v);
    }

}
