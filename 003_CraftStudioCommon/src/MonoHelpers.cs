/*
 * Provides hand-written XNA math routines that build, combine, invert and decompose 4x4 transforms
 * and quaternions in the row-vector layout, where translation sits in M41-M43 and v * A * B
 * applies A first. The static constructor turns zero-initialised readonly fields into identity
 * constants, and MatrixDecompose uses QuaternionIdentity and QuaternionCreateFromRotationMatrix.
 * For a unit quaternion q, a matrix built by MatrixCreateFromQuaternion converts back through
 * QuaternionCreateFromRotationMatrix to q or -q, which give the same rotation. The one-argument
 * MatrixInvert delegates to the ref/out overload.
 */
using System;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon
{
	public static class MonoHelpers
	{
		/// <summary>
		/// Readonly value-type fields start zeroed; only the static constructor fills in identity
		/// entries, and Vector3Zero keeps its zero default.
		/// </summary>
		public static readonly Matrix MatrixIdentity;
		public static readonly Quaternion QuaternionIdentity;
		public static readonly Vector3 Vector3Zero;

		static MonoHelpers()
		{
			// Only the diagonal is set; every other entry stays at its zero default, which gives
			// the identity matrix.
			MatrixIdentity.M11 = MatrixIdentity.M22 = MatrixIdentity.M33 = MatrixIdentity.M44 = 1.0f;
			// X, Y and Z stay zero, so (0,0,0,1) is the no-rotation quaternion.
			QuaternionIdentity.W = 1.0f;
		}



		public static void NormalizeQuaternion(ref Quaternion _quat)
		{
			// This is the squared length; for a zero quaternion f becomes infinite below and every
			// component becomes NaN.
			float f = _quat.X * _quat.X + _quat.Y * _quat.Y + _quat.Z * _quat.Z + _quat.W * _quat.W;
			f = 1.0f / (float)Math.Sqrt(f);
			_quat.X *= f;
			_quat.Y *= f;
			_quat.Z *= f;
			_quat.W *= f;
		}

		/// <summary>
		/// Returns the conjugate divided by the squared length, so a unit quaternion just has X, Y
		/// and Z negated, and (0,0,0,2) becomes (0,0,0,0.5).
		/// </summary>
		public static Quaternion QuaternionInverse(Quaternion _quat)
		{
			Quaternion quaternion = new Quaternion();

			float f = _quat.X * _quat.X + _quat.Y * _quat.Y + _quat.Z * _quat.Z + _quat.W * _quat.W;
			f = 1.0f / f;
			quaternion.X = -_quat.X * f;
			quaternion.Y = -_quat.Y * f;
			quaternion.Z = -_quat.Z * f;
			quaternion.W = _quat.W * f;

			return quaternion;
		}

		/// <summary>
		/// Expects unit-length, orthogonal upper 3x3 rows in the row-vector layout; the translation
		/// row and the fourth column are not read.
		/// </summary>
		public static Quaternion QuaternionCreateFromRotationMatrix(Matrix matrix)
		{
			float trace = matrix.M11 + matrix.M22 + matrix.M33;

			Quaternion quaternion = new Quaternion();

			// For the identity matrix the trace is 3, s is 2, W is 1 and s then becomes 0.25,
			// which leaves X, Y and Z at 0.
			if (trace > 0.0f)
			{
				float s = (float)Math.Sqrt(trace + 1.0f);
				quaternion.W = s * 0.5f;
				s = 0.5f / s;
				quaternion.X = (matrix.M23 - matrix.M32) * s;
				quaternion.Y = (matrix.M31 - matrix.M13) * s;
				quaternion.Z = (matrix.M12 - matrix.M21) * s;
			}
			else
			{
				// When the trace is not positive, the branch picks the largest diagonal entry so
				// the square root, and therefore the divisor invS, stays well away from zero.
				if (matrix.M11 >= matrix.M22 && matrix.M11 >= matrix.M33)
				{
					// For a 180-degree turn about X (diagonal 1, -1, -1) this gives sqrt(4) = 2,
					// so X is 1 and W is 0.
					float s = (float)Math.Sqrt(1.0f + matrix.M11 - matrix.M22 - matrix.M33);
					float invS = 0.5f / s;
					quaternion.X = 0.5f * s;
					quaternion.Y = (matrix.M12 + matrix.M21) * invS;
					quaternion.Z = (matrix.M13 + matrix.M31) * invS;
					quaternion.W = (matrix.M23 - matrix.M32) * invS;
				}
				else if (matrix.M22 > matrix.M33)
				{
					float s = (float)Math.Sqrt(1.0f + matrix.M22 - matrix.M11 - matrix.M33);
					float invS = 0.5f / s;
					quaternion.X = (matrix.M21 + matrix.M12) * invS;
					quaternion.Y = 0.5f * s;
					quaternion.Z = (matrix.M32 + matrix.M23) * invS;
					quaternion.W = (matrix.M31 - matrix.M13) * invS;
				}
				else
				{
					float s = (float)Math.Sqrt(1.0f + matrix.M33 - matrix.M11 - matrix.M22);
					float invS = 0.5f / s;
					quaternion.X = (matrix.M31 + matrix.M13) * invS;
					quaternion.Y = (matrix.M32 + matrix.M23) * invS;
					quaternion.Z = 0.5f * s;
					quaternion.W = (matrix.M12 - matrix.M21) * invS;
				}
			}

			return quaternion;
		}

		/// <summary>
		/// Hamilton product q1 * q2: the vector part adds each vector scaled by the other
		/// quaternion's W plus their cross product, and W is the product of the Ws minus the dot
		/// product.
		/// </summary>
		public static Quaternion QuaternionMultiply(Quaternion _quat1, Quaternion _quat2)
		{
			Quaternion quaternion = new Quaternion();

			float x = _quat1.X;
			float y = _quat1.Y;
			float z = _quat1.Z;
			float w = _quat1.W;
			float rhsX = _quat2.X;
			float rhsY = _quat2.Y;
			float rhsZ = _quat2.Z;
			float rhsW = _quat2.W;
			// These three terms are the cross product of the two vector parts.
			float cX = y * rhsZ - z * rhsY;
			float cY = z * rhsX - x * rhsZ;
			float cZ = x * rhsY - y * rhsX;
			float dot = (x * rhsX + y * rhsY) + (z * rhsZ);
			quaternion.X = (x * rhsW + rhsX * w) + cX;
			quaternion.Y = (y * rhsW + rhsY * w) + cY;
			quaternion.Z = (z * rhsW + rhsZ * w) + cZ;
			quaternion.W = (w * rhsW) - dot;

			return quaternion;
		}

		/// <summary>
		/// Row-vector rotation about X with sin at M23 and -sin at M32, so (0,1,0) turned by +90
		/// degrees becomes (0,0,1).
		/// </summary>
		public static Matrix MatrixCreateRotationX(float radians)
		{
			Matrix matrix = new Matrix();

			float cosRadians = (float)Math.Cos(radians);
			float sinRadians = (float)Math.Sin(radians);

			matrix.M11 = 1.0f;
			matrix.M12 = 0.0f;
			matrix.M13 = 0.0f;
			matrix.M14 = 0.0f;

			matrix.M21 = 0.0f;
			matrix.M22 = cosRadians;
			matrix.M23 = sinRadians;
			matrix.M24 = 0.0f;

			matrix.M31 = 0.0f;
			matrix.M32 = -sinRadians;
			matrix.M33 = cosRadians;
			matrix.M34 = 0.0f;

			matrix.M41 = 0.0f;
			matrix.M42 = 0.0f;
			matrix.M43 = 0.0f;
			matrix.M44 = 1.0f;

			return matrix;
		}

		/// <summary>
		/// Same layout about Y: -sin at M13 and sin at M31 turn (0,0,1) by +90 degrees into
		/// (1,0,0).
		/// </summary>
		public static Matrix MatrixCreateRotationY(float radians)
		{
			Matrix matrix = new Matrix();

			float cosRadians = (float)Math.Cos(radians);
			float sinRadians = (float)Math.Sin(radians);

			matrix.M11 = cosRadians;
			matrix.M12 = 0.0f;
			matrix.M13 = -sinRadians;
			matrix.M14 = 0.0f;

			matrix.M21 = 0.0f;
			matrix.M22 = 1.0f;
			matrix.M23 = 0.0f;
			matrix.M24 = 0.0f;

			matrix.M31 = sinRadians;
			matrix.M32 = 0.0f;
			matrix.M33 = cosRadians;
			matrix.M34 = 0.0f;

			matrix.M41 = 0.0f;
			matrix.M42 = 0.0f;
			matrix.M43 = 0.0f;
			matrix.M44 = 1.0f;

			return matrix;
		}

		/// <summary>
		/// About Z, sin at M12 turns (1,0,0) by +90 degrees into (0,1,0).
		/// </summary>
		public static Matrix MatrixCreateRotationZ(float _fRadians)
		{
			Matrix matrix = new Matrix();

			float cosRadians = (float)Math.Cos(_fRadians);
			float sinRadians = (float)Math.Sin(_fRadians);

			matrix.M11 = cosRadians;
			matrix.M12 = sinRadians;
			matrix.M13 = 0.0f;
			matrix.M14 = 0.0f;

			matrix.M21 = -sinRadians;
			matrix.M22 = cosRadians;
			matrix.M23 = 0.0f;
			matrix.M24 = 0.0f;

			matrix.M31 = 0.0f;
			matrix.M32 = 0.0f;
			matrix.M33 = 1.0f;
			matrix.M34 = 0.0f;

			matrix.M41 = 0.0f;
			matrix.M42 = 0.0f;
			matrix.M43 = 0.0f;
			matrix.M44 = 1.0f;

			return matrix;
		}

		/// <summary>
		/// Uniform scale on the three diagonal entries; M44 stays 1 so transformed points keep w =
		/// 1.
		/// </summary>
		public static Matrix MatrixCreateScale(float _fScale)
		{
			Matrix matrix = new Matrix();

			matrix.M11 = _fScale;
			matrix.M12 = 0.0f;
			matrix.M13 = 0.0f;
			matrix.M14 = 0.0f;

			matrix.M21 = 0.0f;
			matrix.M22 = _fScale;
			matrix.M23 = 0.0f;
			matrix.M24 = 0.0f;

			matrix.M31 = 0.0f;
			matrix.M32 = 0.0f;
			matrix.M33 = _fScale;
			matrix.M34 = 0.0f;

			matrix.M41 = 0.0f;
			matrix.M42 = 0.0f;
			matrix.M43 = 0.0f;
			matrix.M44 = 1.0f;

			return matrix;
		}

		/// <summary>
		/// Per-axis variant. A negative component mirrors that axis, and MatrixDecompose reports
		/// any such mirror as a negative X scale and folds the rest into the rotation.
		/// </summary>
		public static Matrix MatrixCreateScale(Vector3 _vScale)
		{
			Matrix matrix = new Matrix();

			matrix.M11 = _vScale.X;
			matrix.M12 = 0.0f;
			matrix.M13 = 0.0f;
			matrix.M14 = 0.0f;

			matrix.M21 = 0.0f;
			matrix.M22 = _vScale.Y;
			matrix.M23 = 0.0f;
			matrix.M24 = 0.0f;

			matrix.M31 = 0.0f;
			matrix.M32 = 0.0f;
			matrix.M33 = _vScale.Z;
			matrix.M34 = 0.0f;

			matrix.M41 = 0.0f;
			matrix.M42 = 0.0f;
			matrix.M43 = 0.0f;
			matrix.M44 = 1.0f;

			return matrix;
		}

		/// <summary>
		/// Yields a pure rotation only for a unit quaternion, because the diagonal terms of the
		/// form 1 - 2(...) assume a squared length of 1.
		/// </summary>
		public static Matrix MatrixCreateFromQuaternion(Quaternion _quat)
		{
			float xx = _quat.X * _quat.X;
			float yy = _quat.Y * _quat.Y;
			float zz = _quat.Z * _quat.Z;
			float xy = _quat.X * _quat.Y;
			float wz = _quat.Z * _quat.W;
			float xz = _quat.Z * _quat.X;
			float wy = _quat.Y * _quat.W;
			float yz = _quat.Y * _quat.Z;
			float wx = _quat.X * _quat.W;

			Matrix matrix = new Matrix();

			// Each row holds a rotated basis vector in the row-vector layout; for (0,0,0,1) every
			// cross term is 0 and the result is the identity.
			matrix.M11 = 1.0f - 2.0f * (yy + zz);
			matrix.M12 = 2.0f * (xy + wz);
			matrix.M13 = 2.0f * (xz - wy);
			matrix.M14 = 0.0f;

			matrix.M21 = 2.0f * (xy - wz);
			matrix.M22 = 1.0f - 2.0f * (zz + xx);
			matrix.M23 = 2.0f * (yz + wx);
			matrix.M24 = 0.0f;

			matrix.M31 = 2.0f * (xz + wy);
			matrix.M32 = 2.0f * (yz - wx);
			matrix.M33 = 1.0f - 2.0f * (yy + xx);
			matrix.M34 = 0.0f;

			matrix.M41 = 0.0f;
			matrix.M42 = 0.0f;
			matrix.M43 = 0.0f;
			matrix.M44 = 1.0f;

			return matrix;
		}

		/// <summary>
		/// The offset goes in the bottom row, which a row vector with w = 1 picks up as an added
		/// (X,Y,Z).
		/// </summary>
		public static Matrix MatrixCreateTranslation(Vector3 _vPosition)
		{
			Matrix matrix = new Matrix();

			matrix.M11 = 1.0f;
			matrix.M12 = 0.0f;
			matrix.M13 = 0.0f;
			matrix.M14 = 0.0f;

			matrix.M21 = 0.0f;
			matrix.M22 = 1.0f;
			matrix.M23 = 0.0f;
			matrix.M24 = 0.0f;

			matrix.M31 = 0.0f;
			matrix.M32 = 0.0f;
			matrix.M33 = 1.0f;
			matrix.M34 = 0.0f;

			matrix.M41 = _vPosition.X;
			matrix.M42 = _vPosition.Y;
			matrix.M43 = _vPosition.Z;
			matrix.M44 = 1.0f;

			return matrix;
		}

		/// <summary>
		/// Each entry is row i of matrix1 dotted with column j of matrix2, so with row vectors v *
		/// result applies matrix1 first and then matrix2.
		/// </summary>
		public static Matrix MatrixMultiply(Matrix matrix1, Matrix matrix2)
		{
			Matrix matrix = new Matrix();

			matrix.M11 = matrix1.M11 * matrix2.M11 + matrix1.M12 * matrix2.M21 + matrix1.M13 * matrix2.M31 + matrix1.M14 * matrix2.M41;
			matrix.M12 = matrix1.M11 * matrix2.M12 + matrix1.M12 * matrix2.M22 + matrix1.M13 * matrix2.M32 + matrix1.M14 * matrix2.M42;
			matrix.M13 = matrix1.M11 * matrix2.M13 + matrix1.M12 * matrix2.M23 + matrix1.M13 * matrix2.M33 + matrix1.M14 * matrix2.M43;
			matrix.M14 = matrix1.M11 * matrix2.M14 + matrix1.M12 * matrix2.M24 + matrix1.M13 * matrix2.M34 + matrix1.M14 * matrix2.M44;
			matrix.M21 = matrix1.M21 * matrix2.M11 + matrix1.M22 * matrix2.M21 + matrix1.M23 * matrix2.M31 + matrix1.M24 * matrix2.M41;
			matrix.M22 = matrix1.M21 * matrix2.M12 + matrix1.M22 * matrix2.M22 + matrix1.M23 * matrix2.M32 + matrix1.M24 * matrix2.M42;
			matrix.M23 = matrix1.M21 * matrix2.M13 + matrix1.M22 * matrix2.M23 + matrix1.M23 * matrix2.M33 + matrix1.M24 * matrix2.M43;
			matrix.M24 = matrix1.M21 * matrix2.M14 + matrix1.M22 * matrix2.M24 + matrix1.M23 * matrix2.M34 + matrix1.M24 * matrix2.M44;
			matrix.M31 = matrix1.M31 * matrix2.M11 + matrix1.M32 * matrix2.M21 + matrix1.M33 * matrix2.M31 + matrix1.M34 * matrix2.M41;
			matrix.M32 = matrix1.M31 * matrix2.M12 + matrix1.M32 * matrix2.M22 + matrix1.M33 * matrix2.M32 + matrix1.M34 * matrix2.M42;
			matrix.M33 = matrix1.M31 * matrix2.M13 + matrix1.M32 * matrix2.M23 + matrix1.M33 * matrix2.M33 + matrix1.M34 * matrix2.M43;
			matrix.M34 = matrix1.M31 * matrix2.M14 + matrix1.M32 * matrix2.M24 + matrix1.M33 * matrix2.M34 + matrix1.M34 * matrix2.M44;
			matrix.M41 = matrix1.M41 * matrix2.M11 + matrix1.M42 * matrix2.M21 + matrix1.M43 * matrix2.M31 + matrix1.M44 * matrix2.M41;
			matrix.M42 = matrix1.M41 * matrix2.M12 + matrix1.M42 * matrix2.M22 + matrix1.M43 * matrix2.M32 + matrix1.M44 * matrix2.M42;
			matrix.M43 = matrix1.M41 * matrix2.M13 + matrix1.M42 * matrix2.M23 + matrix1.M43 * matrix2.M33 + matrix1.M44 * matrix2.M43;
			matrix.M44 = matrix1.M41 * matrix2.M14 + matrix1.M42 * matrix2.M24 + matrix1.M43 * matrix2.M34 + matrix1.M44 * matrix2.M44;

			return matrix;
		}

		/// <summary>
		/// Scale is the length of each basis row; a mirroring matrix (a negative determinant of the
		/// upper 3x3) gets a negative X scale, so the rotation is built from an unmirrored basis.
		/// </summary>
		public static bool MatrixDecompose(Matrix _matrix, out Vector3 scale, out Quaternion rotation, out Vector3 translation)
		{
			// Translation and scale are written before the zero check, so callers receive them
			// even when false is returned.
			translation.X = _matrix.M41;
			translation.Y = _matrix.M42;
			translation.Z = _matrix.M43;

			// Gets the sign of the upper 3x3 determinant by expanding along the first row. For
			// MatrixCreateScale(new Vector3(-1,1,1)) it is -1, so scale.X becomes -1, the
			// normalized M11 is -1 / -1 = 1, and the rotation is the identity.
			float signX = (Math.Sign(_matrix.M11 * (_matrix.M22 * _matrix.M33 - _matrix.M23 * _matrix.M32) - _matrix.M12 * (_matrix.M21 * _matrix.M33 - _matrix.M23 * _matrix.M31) + _matrix.M13 * (_matrix.M21 * _matrix.M32 - _matrix.M22 * _matrix.M31)) < 0) ? -1 : 1;
			// Each scale is the length of one basis row, so a scale matrix of (2,3,4) yields
			// exactly 2, 3 and 4.
			scale.X = signX * (float)Math.Sqrt(_matrix.M11 * _matrix.M11 + _matrix.M12 * _matrix.M12 + _matrix.M13 * _matrix.M13);
			scale.Y = (float)Math.Sqrt(_matrix.M21 * _matrix.M21 + _matrix.M22 * _matrix.M22 + _matrix.M23 * _matrix.M23);
			scale.Z = (float)Math.Sqrt(_matrix.M31 * _matrix.M31 + _matrix.M32 * _matrix.M32 + _matrix.M33 * _matrix.M33);

			// A zero-length row cannot be normalized, so rotation falls back to the identity and
			// the method returns false.
			if (scale.X == 0.0 || scale.Y == 0.0 || scale.Z == 0.0)
			{
				rotation = QuaternionIdentity;
				return false;
			}

			// Dividing each row by its scale leaves unit-length rows for
			// QuaternionCreateFromRotationMatrix, and the fourth column and translation row are
			// reset.
			Matrix normalizedMatrix = new Matrix();

			normalizedMatrix.M11 = _matrix.M11 / scale.X;
			normalizedMatrix.M12 = _matrix.M12 / scale.X;
			normalizedMatrix.M13 = _matrix.M13 / scale.X;
			normalizedMatrix.M14 = 0.0f;

			normalizedMatrix.M21 = _matrix.M21 / scale.Y;
			normalizedMatrix.M22 = _matrix.M22 / scale.Y;
			normalizedMatrix.M23 = _matrix.M23 / scale.Y;
			normalizedMatrix.M24 = 0.0f;

			normalizedMatrix.M31 = _matrix.M31 / scale.Z;
			normalizedMatrix.M32 = _matrix.M32 / scale.Z;
			normalizedMatrix.M33 = _matrix.M33 / scale.Z;
			normalizedMatrix.M34 = 0.0f;

			normalizedMatrix.M41 = 0.0f;
			normalizedMatrix.M42 = 0.0f;
			normalizedMatrix.M43 = 0.0f;
			normalizedMatrix.M44 = 1.0f;

			rotation = QuaternionCreateFromRotationMatrix(normalizedMatrix);

			return true;
		}

		/// <summary>
		/// Passing one local as both ref and out works because the overload copies all sixteen
		/// entries into locals before it writes to result.
		/// </summary>
		public static Matrix MatrixInvert(Matrix matrix)
		{
			MatrixInvert(ref matrix, out matrix);
			return matrix;
		}

		public static void MatrixInvert(ref Matrix matrix, out Matrix result)
		{
			// Use Laplace expansion: build the cofactors from 2x2 determinants,
			// then divide the adjugate matrix by the determinant

			double m11 = matrix.M11;
			// Entries are widened to double, and every input is captured before result is touched,
			// so matrix and result may be the same variable.
			double m12 = matrix.M12;
			double m13 = matrix.M13;
			double m14 = matrix.M14;
			double m21 = matrix.M21;
			double m22 = matrix.M22;
			double m23 = matrix.M23;
			double m24 = matrix.M24;
			double m31 = matrix.M31;
			double m32 = matrix.M32;
			double m33 = matrix.M33;
			double m34 = matrix.M34;
			double m41 = matrix.M41;
			double m42 = matrix.M42;
			double m43 = matrix.M43;
			double m44 = matrix.M44;

			// These are 2x2 minors of rows 3 and 4, indexed by their columns, and they are reused
			// for the first two result columns.
			float det3344 = (float)(m33 * m44 - m34 * m43);
			float det3244 = (float)(m32 * m44 - m34 * m42);
			float det3243 = (float)(m32 * m43 - m33 * m42);
			float det3144 = (float)(m31 * m44 - m34 * m41);
			float det3143 = (float)(m31 * m43 - m33 * m41);
			float det3142 = (float)(m31 * m42 - m32 * m41);

			// These four values are the signed cofactors of the first row's entries: weighted by
			// that row, they sum to the determinant, and they fill the first result column because
			// the adjugate is the transposed cofactor matrix.
			float cofactor11 = (float)(m22 * det3344 - m23 * det3244 + m24 * det3243);
			float cofactor21 = (float)(-(m21 * det3344 - m23 * det3144 + m24 * det3143));
			float cofactor31 = (float)(m21 * det3244 - m22 * det3144 + m24 * det3142);
			float cofactor41 = (float)(-(m21 * det3243 - m22 * det3143 + m23 * det3142));

			// A singular matrix gives a zero determinant, so invDet is infinite and the result
			// holds infinities or NaN instead of an exception being thrown.
			float invDet = (float)(1.0 / (m11 * cofactor11 + m12 * cofactor21 + m13 * cofactor31 + m14 * cofactor41));

			result.M11 = cofactor11 * invDet;
			result.M21 = cofactor21 * invDet;
			result.M31 = cofactor31 * invDet;
			result.M41 = cofactor41 * invDet;

			result.M12 = (float)(-(m12 * det3344 - m13 * det3244 + m14 * det3243)) * invDet;
			result.M22 = (float)(m11 * det3344 - m13 * det3144 + m14 * det3143) * invDet;
			result.M32 = (float)(-(m11 * det3244 - m12 * det3144 + m14 * det3142)) * invDet;
			result.M42 = (float)(m11 * det3243 - m12 * det3143 + m13 * det3142) * invDet;

			// These are minors of rows 2 and 4, used for the third result column.
			float det2344 = (float)(m23 * m44 - m24 * m43);
			float det2244 = (float)(m22 * m44 - m24 * m42);
			float det2243 = (float)(m22 * m43 - m23 * m42);
			float det2144 = (float)(m21 * m44 - m24 * m41);
			float det2143 = (float)(m21 * m43 - m23 * m41);
			float det2142 = (float)(m21 * m42 - m22 * m41);

			result.M13 = (float)(m12 * det2344 - m13 * det2244 + m14 * det2243) * invDet;
			result.M23 = (float)(-(m11 * det2344 - m13 * det2144 + m14 * det2143)) * invDet;
			result.M33 = (float)(m11 * det2244 - m12 * det2144 + m14 * det2142) * invDet;
			result.M43 = (float)(-(m11 * det2243 - m12 * det2143 + m13 * det2142)) * invDet;

			// These are minors of rows 2 and 3, used for the last result column; for the identity
			// every cofactor is 0 or 1 and invDet is 1, so the identity is returned.
			float det2334 = (float)(m23 * m34 - m24 * m33);
			float det2234 = (float)(m22 * m34 - m24 * m32);
			float det2233 = (float)(m22 * m33 - m23 * m32);
			float det2134 = (float)(m21 * m34 - m24 * m31);
			float det2133 = (float)(m21 * m33 - m23 * m31);
			float det2132 = (float)(m21 * m32 - m22 * m31);

			result.M14 = (float)(-(m12 * det2334 - m13 * det2234 + m14 * det2233)) * invDet;
			result.M24 = (float)(m11 * det2334 - m13 * det2134 + m14 * det2133) * invDet;
			result.M34 = (float)(-(m11 * det2234 - m12 * det2134 + m14 * det2132)) * invDet;
			result.M44 = (float)(m11 * det2233 - m12 * det2133 + m13 * det2132) * invDet;
		}

		/// <summary>
		/// Reads the bottom row, the same place MatrixCreateTranslation writes to and
		/// MatrixDecompose reads from.
		/// </summary>
		public static Vector3 MatrixGetTranslation(Matrix _matrix)
		{
			Vector3 v = new Vector3();

			v.X = _matrix.M41;
			v.Y = _matrix.M42;
			v.Z = _matrix.M43;

			return v;
		}
	}
}
