using System;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Camera
{
    /// <summary>
    /// Holds the view and projection matrices as caches. Setters only raise a flag, and the matrix
    /// is rebuilt the next time its property is read.
    /// </summary>
    public class Camera
    {
        #region Constructor
        /// <summary>
        /// Create an initialize a new instance of the Camera class.
        /// </summary>
        public Camera()
        {
        }
        #endregion
        #region Camera capabilities
        /// <summary>
        /// Return the view matrix
        /// </summary>
        public Matrix ViewMatrix
        {
            get
            {
                if (_viewNeedUpdate)
                    UpdateView();
                return _viewMatrix;
            }
        }
        #endregion

        #region Camera properties
        /// <summary>
        /// Get or set the position of the camera in world space.
        /// </summary>
        public Vector3 Position
        {
            get { return _position; }
            set
            {
                _position = value;
                _viewNeedUpdate = true;
            }
        }

        /// <summary>
        /// Get or set the orientation of the camera in world space.
        /// </summary>
        public Quaternion Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                _viewNeedUpdate = true;
            }
        }

        /// <summary>
        /// Get a ray from the camera position to a given point on the screen.
        /// A ray is used in a ray-triangle intersection testing.
        /// </summary>
        public Ray ComputeScreenRay(Point _hitPoint)
        {
            // Vectors representing the hit point in the screen space.
            Vector3 vHitPoint = new Vector3(_hitPoint.X, _hitPoint.Y, 0.0f);
            // Depths 0 and 1 unproject onto the near and far planes.
            Vector3 vHitPoint2 = new Vector3(_hitPoint.X, _hitPoint.Y, 1.0f);

            // Calculate the near and far vectors of the unprojected space.
            Vector3 vNear, vFar;
            // The world matrix is identity, so the results are world-space points.
            vNear = Viewport.Unproject(vHitPoint, ProjectionMatrix, ViewMatrix, Matrix.Identity);
            vFar = Viewport.Unproject(vHitPoint2, ProjectionMatrix, ViewMatrix, Matrix.Identity);

            // Calculate the direction between the two vectors.
            Vector3 vDirect = vFar - vNear;
            // The direction is normalized so that hit distances along the ray are in world units.
            vDirect.Normalize();

            return new Ray(vNear, vDirect);
        }
        #endregion

        #region Projection matrix methods
        /// <summary>
        /// Update the projection matrix
        /// </summary>
        private void UpdateProjection()
        {
            switch (ProjectionMode)
            {
                case ProjectionMode.Perspective:
                    _projMatrix = Matrix.CreatePerspectiveFieldOfView(FOV, Viewport.AspectRatio, NearPlane, FarPlane);
                    break;
                case ProjectionMode.Orthographic:
                    // The view volume is OrthographicScale high and Scale × AspectRatio wide.
                    // Before projecting, it is shifted by a small offset that shrinks as the scale
                    // grows. Example: with scale 10 and aspect 2, the volume is 20×10, shifted by
                    // −0.025 on x and +0.05 on y.
                    _projMatrix = Matrix.CreateTranslation(-1.0f / (2.0f * _fOrthographicScale * Viewport.AspectRatio), 1.0f / (2.0f * _fOrthographicScale), 0.0f) *
                                  Matrix.CreateOrthographic(_fOrthographicScale * Viewport.AspectRatio, _fOrthographicScale, NearPlane, FarPlane);
                    break;
                case ProjectionMode.Custom:
                    _projMatrix = CustomProjectionMatrix;
                    break;
            }
            _projNeedUpdate = false;
        }
        #endregion 

        #region View matrix methods
        /// <summary>
        /// Update the view matrix
        /// </summary>
        private void UpdateView()
        {
            // This is the inverse of rotate-then-translate, written for XNA's row vectors. The
            // translation must come first and the inverted rotation second.
            _viewMatrix = Matrix.CreateTranslation(-Position) *
                            Matrix.Invert(Matrix.CreateFromQuaternion(Orientation));
            _viewNeedUpdate = false;
        }
        #endregion
        #region Member Variables
        /// <summary>
        /// The point of display nearest to the camera.
        /// </summary>
        public const float DefaultNearPlane = 0.1f;
        public float NearPlane
        {
            get { return _fNearPlane; }
            set
            {
                _fNearPlane = value;
                _projNeedUpdate = true;
            }
        }
        private float _fNearPlane = DefaultNearPlane;

        /// <summary>
        /// The point of display farthest from the camera.
        /// </summary>
        public const float DefaultFarPlane = 1000.0f;
        public float FarPlane
        {
            get { return _fFarPlane; }
            set
            {
                _fFarPlane = value;
                _projNeedUpdate = true;
            }
        }
        private float _fFarPlane = DefaultFarPlane;

        /// <summary>
        /// Fog min distance
        /// </summary>
        public float FogMinDistance = DefaultFarPlane;

        /// <summary>
        /// Fog max distance
        /// </summary>
        public float FogMaxDistance = DefaultFarPlane;

        /// <summary>
        /// The projection matrix
        /// </summary>
        private Matrix _projMatrix;

        /// <summary>
        /// Indicate if the projection matrix need to be recalculated
        /// </summary>
        private bool _projNeedUpdate = true;

        /// <summary>
        /// Angle of the field of view (vertical)
        /// </summary>
        private float _fFOV = (float)Math.PI / 4.0f;

        /// <summary>
        /// The viewport used
        /// </summary>
        private Microsoft.Xna.Framework.Graphics.Viewport _viewport;

        /// <summary>
        /// The projection mode (perpspective, orthographique) 
        /// </summary>
        private ProjectionMode _projMode;

        /// <summary>
        /// The custom projection matrix
        /// </summary>
        private Matrix _customProjMatrix;

        /// <summary>
        /// Orthographic scale
        /// </summary>
        private float _fOrthographicScale = 10.0f;

        /// <summary>
        /// The view matrix used
        /// </summary>
        private Matrix _viewMatrix;

        /// <summary>
        /// Indicate if the view matrix need to be recalculated
        /// </summary>
        private bool _viewNeedUpdate = true;

        /// <summary>
        /// Camera position
        /// </summary>
        private Vector3 _position;

        /// <summary>
        /// Camera orientation
        /// </summary>
        private Quaternion _orientation = Quaternion.Identity;
        #endregion

        /// <summary>
        /// Get the projection matrix
        /// </summary>
        public Matrix ProjectionMatrix
        {
            get
            {
                // The matrix is rebuilt lazily, so the Viewport and mode must be set before the
                // first read. The aspect ratio comes from the Viewport.
                if (_projNeedUpdate)
                    UpdateProjection();
                return _projMatrix;
            }
        }

        /// <summary>
        /// Get or set the projection mode
        /// </summary>
        public ProjectionMode ProjectionMode
        {
            get { return _projMode; }
            set 
            { 
                _projMode = value;
                _projNeedUpdate = true;
            }
        }

        /// <summary>
        /// Get or set the field of view
        /// </summary>
        public float FOV
        {
            get { return _fFOV; }
            set
            {
                _fFOV = value;
                // Other modes do not use FOV, so they keep their cached matrix. Switching to
                // Perspective later still picks up the value, because the ProjectionMode setter
                // always raises the flag.
                if (this.ProjectionMode == ProjectionMode.Perspective)
                    _projNeedUpdate = true;
            }
        }

        /// <summary>
        /// Get or set the orthographic scale
        /// </summary>
        public float OrthographicScale
        {
            get { return _fOrthographicScale; }
            set
            {
                _fOrthographicScale = value;
                if (this.ProjectionMode == ProjectionMode.Orthographic)
                    _projNeedUpdate = true;
            }
        }

        /// <summary>
        /// Get or set the viewport
        /// </summary>
        public Microsoft.Xna.Framework.Graphics.Viewport Viewport
        {
            get { return _viewport; }
            set 
            {
                _viewport = value;
                // The aspect ratio comes from the viewport, so a resize must invalidate the
                // projection.
                _projNeedUpdate = true;
            }
        }

        /// <summary>
        /// Get or set the custom projection matrix
        /// </summary>
        public Matrix CustomProjectionMatrix
        {
            get { return _customProjMatrix; }
            set 
            { 
                _customProjMatrix = value;
                if (this.ProjectionMode == ProjectionMode.Custom)
                    _projNeedUpdate = true;
            }
        }
    }
}
