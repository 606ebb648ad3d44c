/*
 * Stores integer 3D coordinates as a mutable value type that serves both as a set or dictionary
 * key and as a componentwise arithmetic operand. Equals, GetHashCode, == and != all compare the
 * three components, so vectors with equal components are interchangeable as keys. The arithmetic
 * operators and the <= and >= tests act on each axis separately, and ToVector3 converts to the XNA
 * float vector.
 */
using System;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon
{
	public struct IntVector3 : IEquatable<IntVector3>
	{
		public int X;
		public int Y;
		public int Z;
        public IntVector3(int _x, int _y, int _z)
        {
            X = _x;
            Y = _y;
            Z = _z;
        }
        public IntVector3(int _i)
        {
            X = Y = Z = _i;
        }

		/// <summary>
		/// Zero and One return copies of these static values, so changing a returned copy's fields
		/// never alters them.
		/// </summary>
		private static IntVector3 mZeroVector = new IntVector3(0);
		private static IntVector3 mOneVector  = new IntVector3(1);
		public static IntVector3 Zero { get { return mZeroVector; } }
		public static IntVector3 One  { get { return mOneVector;  } }



		public bool Equals(IntVector3 _other)
		{
			return (X == _other.X &&
			        Y == _other.Y &&
				    Z == _other.Z); 
		}

		public override bool Equals(Object _other)
		{ 
			// A null argument yields false through the base struct equality.
			if (_other == null)
				return base.Equals(_other); 

			if (GetType() != _other.GetType()) 
				return false; 

			IntVector3 otherV = (IntVector3)_other;
			return (X == otherV.X && 
			        Y == otherV.Y && 
			        Z == otherV.Z);
		}


        /// <summary>
        /// XOR ignores component order, so (1,2,3) and (3,2,1) both hash to 0, and Equals is what
        /// tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return X ^ Y ^ Z;
        }


		public static bool operator == (IntVector3 _first, IntVector3 _second)
		{
			return (_first.X == _second.X &&
			        _first.Y == _second.Y &&
				    _first.Z == _second.Z);
		}

		public static bool operator != (IntVector3 _first, IntVector3 _second)
		{
			return (_first.X != _second.X ||
			        _first.Y != _second.Y ||
				    _first.Z != _second.Z);
		}

		public static IntVector3 operator + (IntVector3 _first, IntVector3 _second)
		{
			return new IntVector3(_first.X + _second.X, 
			                             _first.Y + _second.Y, 
			                             _first.Z + _second.Z);
		}
	
		public static IntVector3 operator - (IntVector3 _first, IntVector3 _second)
		{
			return new IntVector3(_first.X - _second.X, 
			                             _first.Y - _second.Y, 
			                             _first.Z - _second.Z);
		}
		/// <summary>
		/// Each axis uses C# integer remainder, which keeps the dividend's sign: (-1,5,17) %
		/// (16,16,16) gives (-1,5,1), and a zero divisor component throws DivideByZeroException.
		/// </summary>
		public static IntVector3 operator % (IntVector3 _first, IntVector3 _second)
		{
			return new IntVector3(_first.X % _second.X, 
			                            _first.Y % _second.Y, 
			                            _first.Z % _second.Z);
		}
		/// <summary>
		/// Integer division truncates toward zero, so (-1,-17,31) / (16,16,16) gives (0,-1,1).
		/// </summary>
		public static IntVector3 operator / (IntVector3 _first, IntVector3 _second)
		{
			return new IntVector3(_first.X / _second.X, 
			                             _first.Y / _second.Y, 
			                             _first.Z / _second.Z);
		}
		public static IntVector3 operator * (IntVector3 _first, IntVector3 _second)
		{
			return new IntVector3(_first.X * _second.X, 
			                             _first.Y * _second.Y, 
			                             _first.Z * _second.Z);
		}

		/// <summary>
		/// True only when every component of the first is at most the matching one of the second.
		/// </summary>
		public static bool operator <= (IntVector3 _first, IntVector3 _second)
		{
			return (_first.X <= _second.X &&
			        _first.Y <= _second.Y &&
			        _first.Z <= _second.Z);
		}

		/// <summary>
		/// Componentwise like &lt;=, so for (1,5,0) and (2,0,0) neither a &gt;= b nor b &gt;= a
		/// holds.
		/// </summary>
		public static bool operator >= (IntVector3 _first, IntVector3 _second)
		{
			return (_first.X >= _second.X &&
			        _first.Y >= _second.Y &&
			        _first.Z >= _second.Z);
		}

		/// <summary>
		/// Math.Abs throws OverflowException for a component equal to int.MinValue.
		/// </summary>
		public IntVector3 Abs()
		{
			return new IntVector3(Math.Abs(X), Math.Abs(Y), Math.Abs(Z));
		}
			

        /// <summary>
        /// Components are converted to float, so magnitudes above 2^24 may lose precision.
        /// </summary>
        public Vector3 ToVector3()
        {
            Vector3 vResult;
            vResult.X = X;
            vResult.Y = Y;
            vResult.Z = Z;
            return vResult;
        }

		public override string ToString()
		{
			// Prints each component on its own bracketed line, such as [1], [2] and [3] on three
			// lines.
			return String.Format("[{0}]\n[{1}]\n[{2}]", X, Y, Z);
		}
	}
}
