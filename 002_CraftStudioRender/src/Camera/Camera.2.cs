using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Camera
{
    /// <summary>
    /// Camera class
    /// </summary>
    public class Camera
    {
        #region Constants

        /// <summary>
        /// Default clip planes give a depth range of 0.1 to 1000 units.
        /// </summary>
        public const float DefaultNearPlane = 0.1f;
        public const float DefaultFarPlane = 1000.0f;

        #endregion

        #region Private Fields

        // Projection matrix
        private Matrix projectionMatrix;

        // Dirty flag for projection matrix
        private bool projectionMatrixDirty = true;

        // Projection mode of the camera
        private ProjectionMode projectionMode = ProjectionMode.Perspective;

        // Field Of View of the camera in radians (default: Pi/4)
        private float fieldOfView = MathHelper.PiOver4;

        // Orthographic scale of the camera (default: 10)
        private float orthoScale = 10;

        // Viewport related to the camera
        private Viewport viewport;

        // Custom projection matrix
        private Matrix customProjectionMatrix;

        // Current view matrix of the camera
        private Matrix viewMatrix;

        // Dirty flag for view matrix
        private bool viewMatrixDirty = true;

        // Position of the camera
        private Vector3 position;

        // Orientation of the camera
        private Quaternion orientation = Quaternion.Identity;

        // Clip plane distances
        private float nearPlane = DefaultNearPlane;
        private float farPlane = DefaultFarPlane;

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Constructor of Camera class
        /// </summary>
        public Camera()
        {
            
        }

        #endregion

        #region Properties

        /// <summary>
        /// Projection matrix of the camera
        /// </summary>
        public Matrix ProjectionMatrix
        {
            // The matrix is rebuilt lazily, so a setter only marks it dirty and the cost is paid
            // once on the next read.
            get
            {
                if (projectionMatrixDirty)
                    UpdateProjectionMatrix();

                return projectionMatrix;
            }
        }

        /// <summary>
        /// Near plane distance for clipping
        /// </summary>
        public float NearPlane
        {
            // Perspective and orthographic matrices are built from both planes, so a change
            // marks the projection dirty.
            set
            {
                nearPlane = value;
                projectionMatrixDirty = true;
            }
            get
            {
                return nearPlane;
            }
        }

        /// <summary>
        /// Far plane distance for clipping
        /// </summary>
        public float FarPlane
        {
            set
            {
                farPlane = value;
                projectionMatrixDirty = true;
            }
            get
            {
                return farPlane;
            }
        }

        /// <summary>
        /// Min distance from the camera before fog is applied
        /// </summary>
        public float FogMinDistance = DefaultFarPlane;

        /// <summary>
        /// Max distance from the camera before only fog is visible
        /// </summary>
        public float FogMaxDistance = DefaultFarPlane;

        /// <summary>
        /// ProjectionMode of the camera
        /// </summary>
        public ProjectionMode ProjectionMode
        {
            // Always marks the projection dirty, because switching mode changes which inputs the
            // matrix is built from.
            set
            {
                projectionMode = value;
                projectionMatrixDirty = true;
            }
            get
            {
                return projectionMode;
            }
        }

        /// <summary>
        /// Field of view in radians, should not be 0
        /// </summary>
        public float FOV
        {
            // Only marks dirty in perspective mode; if the mode changes later, the ProjectionMode
            // setter forces a rebuild. A zero FOV makes the perspective matrix creation throw.
            set
            {
                fieldOfView = value;
                if (projectionMode == ProjectionMode.Perspective)
                    projectionMatrixDirty = true;
            }
            get
            {
                return fieldOfView;
            }
        }

        /// <summary>
        /// OrthoScale of the camera, only valid when in orthographic projection mode
        /// </summary>
        public float OrthographicScale
        {
            // Only dirties the matrix in orthographic mode; a switch to that mode rebuilds it from
            // the stored value.
            set
            {
                orthoScale = value;
                if (projectionMode == ProjectionMode.Orthographic)
                    projectionMatrixDirty = true;
            }
            get
            {
                return orthoScale;
            }
        }

        /// <summary>
        /// Viewport associated to the camera
        /// </summary>
        public Viewport Viewport
        {
            // Every mode except custom reads the aspect ratio, so a new viewport always forces a
            // rebuild.
            set
            {
                viewport = value;
                projectionMatrixDirty = true;

            }
            get
            {
                return viewport;
            }
        }

        /// <summary>
        /// Custom projection matrix of the camera (used only when in custom mode)
        /// </summary>
        public Matrix CustomProjectionMatrix
        {
            set
            {
                customProjectionMatrix = value;
                if (projectionMode == ProjectionMode.Custom)
                    projectionMatrixDirty = true;
            }
            get
            {
                return customProjectionMatrix;
            }
        }

        /// <summary>
        /// View matrix of the camera
        /// </summary>
        public Matrix ViewMatrix
        {
            // Rebuilt lazily from position and orientation the first time it is read after either
            // one changes.
            get
            {
                if (viewMatrixDirty)
                    UpdateViewMatrix();
                return viewMatrix;
            }
        }

        /// <summary>
        /// Position of the camera
        /// </summary>
        public Vector3 Position
        {
            set
            {
                position = value;
                viewMatrixDirty = true;
            }
            get
            {
                return position;
            }
        }

        /// <summary>
        /// Orientation of the camera
        /// </summary>
        public Quaternion Orientation
        {
            set
            {
                orientation = value;
                viewMatrixDirty = true;
            }
            get
            {
                return orientation;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Create a ray from the camera eye going through the given point of the screen
        /// </summary>
        /// <param name="_hitPoint">Point on the screen</param>
        /// <returns>Ray going from the camera center through the given point of the screen</returns>
        public Ray ComputeScreenRay(Point _hitPoint)
        {
            // Depth 0 and 1 unproject to the near and far clip planes, so the two points span the
            // view frustum along the pick ray.
            Vector3 nearPoint = new Vector3(_hitPoint.X, _hitPoint.Y, 0);
            Vector3 farPoint = new Vector3(_hitPoint.X, _hitPoint.Y, 1);
            Vector3 nearVector3, farVector3, direction;
            // Reads the properties rather than the fields so that any pending matrix rebuild
            // happens first.
            nearVector3 = Viewport.Unproject(nearPoint, ProjectionMatrix, ViewMatrix, Matrix.Identity);
            farVector3 = Viewport.Unproject(farPoint, ProjectionMatrix, ViewMatrix, Matrix.Identity);
            // Normalized so that distances along the ray are in world units.
            direction = farVector3 - nearVector3;
            direction.Normalize();
            return new Ray(nearVector3, direction);
        }

        #endregion

        #region Internal algo

        // Update the projection matrix
        private void UpdateProjectionMatrix()
        {
            switch (ProjectionMode)
            {
                case ProjectionMode.Perspective:
                    // With the default FOV of Pi/4 and a 16:9 viewport, the view is about 0.785
                    // radians tall and about 1.27 radians wide.
                    projectionMatrix = Matrix.CreatePerspectiveFieldOfView(FOV, Viewport.AspectRatio, NearPlane, FarPlane);
                    break;
                case ProjectionMode.Orthographic:
                    // The view is orthoScale units tall and orthoScale times the aspect ratio
                    // wide, e.g. 10 by about 17.8 for 16:9. The translation is applied before the
                    // projection and shifts the view by half a unit divided by those extents.
                    projectionMatrix = Matrix.CreateTranslation(-0.5f / (orthoScale * Viewport.AspectRatio), 0.5f / orthoScale, 0) * Matrix.CreateOrthographic(orthoScale * Viewport.AspectRatio, orthoScale, NearPlane, FarPlane);
                    break;
                case ProjectionMode.Custom:
                    // A change to the custom matrix only takes effect after the next rebuild.
                    projectionMatrix = CustomProjectionMatrix;
                    break;
            }
            projectionMatrixDirty = false;
        }

        // Update the view transform
        private void UpdateViewMatrix()
        {
            // The view matrix is the inverse of the camera's world transform. It undoes the
            // translation first, then the rotation.
            viewMatrix = Matrix.CreateTranslation(-position) * Matrix.Invert(Matrix.CreateFromQuaternion(orientation));
            viewMatrixDirty = false;
        }

        #endregion
    }
}
