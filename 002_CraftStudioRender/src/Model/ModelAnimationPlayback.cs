using System;
using System.Collections.Generic;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Model
{
    /// <summary>
    /// Plays one model animation: the time runs in seconds (a frame lasts
    /// ModelAnimation.FrameDuration) and the key frames give each node a delta from its own pose.
    /// </summary>
    public class ModelAnimationPlayback
    {
        #region Constructor
        public ModelAnimationPlayback(ModelAnimation _animation)
        {
            this.Animation = _animation;
            this.Loop = true;
        }
        #endregion

        #region Get / Set
        public ModelAnimation Animation { get; set; }

        /// <summary>
        /// Time from the start of the animation, in seconds.
        /// </summary>
        public float Time { get; set; }

        public bool Loop { get; set; }

        public bool IsPlaying { get; set; }

        /// <summary>
        /// Length of the animation in seconds, e.g. 30 frames last 1 second.
        /// </summary>
        public float Duration
        {
            get { return this.Animation.Duration * ModelAnimation.FrameDuration; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Advances the time while playing. At the end a looping playback starts over; any other
        /// stops at the end.
        /// </summary>
        public void Update(float _fDeltaTime)
        {
            if (!this.IsPlaying)
                return;

            this.Time += _fDeltaTime;
            if (this.Time >= this.Duration)
            {
                if (this.Loop)
                {
                    this.Time %= this.Duration;
                }
                else
                {
                    this.Time = this.Duration;
                    this.IsPlaying = false;
                }
            }
        }

        /// <summary>
        /// Gives the node's pose at the current time: its own values plus the deltas of the key
        /// frames around the current frame, interpolated as the earlier key frame says. A node the
        /// animation does not name keeps its own pose.
        /// </summary>
        public void GetNodePose(ModelNode _node, out Vector3 _vPosition, out Quaternion _qOrientation, out IntVector3 _vSize, out Vector3 _vPivotOffset, out Vector3 _vScale)
        {
            _vPosition = _node.Position;
            _qOrientation = _node.Orientation;
            _vSize = _node.Size;
            _vPivotOffset = _node.PivotOffset;
            _vScale = _node.Scale;

            ModelNodeAnimation nodeAnimation;
            if (!this.Animation.NodeAnimationByNodeNames.TryGetValue(_node.Name, out nodeAnimation))
                return;

            // FrameDuration (1/30) is not exact in floating point: without the rounding a time on
            // a key frame, such as 0.5 s, would give 14.999999 and the frame before it.
            float fFrame = (float)Math.Round(this.Time / ModelAnimation.FrameDuration, 4);
            ushort uiPrev, uiNext;
            float fAmount;

            if (GetKeyFrames(nodeAnimation, nodeAnimation.PositionKeyFrames, fFrame, out uiPrev, out uiNext, out fAmount))
                _vPosition += Vector3.Lerp(nodeAnimation.PositionKeyFrames[uiPrev].Delta, nodeAnimation.PositionKeyFrames[uiNext].Delta, fAmount);

            // The delta turns the node in its own frame, before its orientation.
            if (GetKeyFrames(nodeAnimation, nodeAnimation.OrientationKeyFrames, fFrame, out uiPrev, out uiNext, out fAmount))
                _qOrientation = _qOrientation * Quaternion.Slerp(nodeAnimation.OrientationKeyFrames[uiPrev].Delta, nodeAnimation.OrientationKeyFrames[uiNext].Delta, fAmount);

            if (GetKeyFrames(nodeAnimation, nodeAnimation.BlockSizeKeyFrames, fFrame, out uiPrev, out uiNext, out fAmount))
            {
                Vector3 vSizeDelta = Vector3.Lerp(nodeAnimation.BlockSizeKeyFrames[uiPrev].Delta.ToVector3(), nodeAnimation.BlockSizeKeyFrames[uiNext].Delta.ToVector3(), fAmount);
                _vSize += new IntVector3((int)Math.Round(vSizeDelta.X), (int)Math.Round(vSizeDelta.Y), (int)Math.Round(vSizeDelta.Z));
            }

            if (GetKeyFrames(nodeAnimation, nodeAnimation.PivotOffsetKeyFrames, fFrame, out uiPrev, out uiNext, out fAmount))
                _vPivotOffset += Vector3.Lerp(nodeAnimation.PivotOffsetKeyFrames[uiPrev].Delta, nodeAnimation.PivotOffsetKeyFrames[uiNext].Delta, fAmount);

            if (GetKeyFrames(nodeAnimation, nodeAnimation.ScaleKeyFrames, fFrame, out uiPrev, out uiNext, out fAmount))
                _vScale += Vector3.Lerp(nodeAnimation.ScaleKeyFrames[uiPrev].Delta, nodeAnimation.ScaleKeyFrames[uiNext].Delta, fAmount);
        }

        /// <summary>
        /// Finds the key frames around the frame and how far it is from the earlier to the later
        /// one (0 to 1). Key frames wrap around the end of the animation: after the last one the
        /// next is the first. False when the list has no key frame.
        /// </summary>
        private bool GetKeyFrames<T>(ModelNodeAnimation _nodeAnimation, SortedList<ushort, T> _aKeyFrames, float _fFrame, out ushort _uiPrev, out ushort _uiNext, out float _fAmount) where T : ModelNodeKeyFrame
        {
            _fAmount = 0.0f;
            if (!_nodeAnimation.GetNearestKeyFrames(_aKeyFrames, (ushort)_fFrame, out _uiPrev, out _uiNext))
                return false;

            // The span and the time since the earlier key frame are counted forward, through the
            // end of the animation where the key frames wrap. Example: 30 frames, keys 20 and 5,
            // frame 25: the span is 15 frames and 5 have passed, so the amount is 1/3.
            float fSpan = _uiNext - _uiPrev;
            if (fSpan <= 0.0f)
                fSpan += this.Animation.Duration;
            float fElapsed = _fFrame - _uiPrev;
            if (fElapsed < 0.0f)
                fElapsed += this.Animation.Duration;

            // An animation that holds its last key frame does not return to the first one.
            if (this.Animation.HoldLastKeyframe && _uiNext <= _uiPrev && _fFrame >= _uiPrev)
                return true;

            switch (_aKeyFrames[_uiPrev].InterpolationMode)
            {
                case InterpolationMode.Linear:
                    _fAmount = MathHelper.Clamp(fElapsed / fSpan, 0.0f, 1.0f);
                    break;
                case InterpolationMode.Smooth:
                    _fAmount = MathHelper.SmoothStep(0.0f, 1.0f, fElapsed / fSpan);
                    break;
            }
            return true;
        }
        #endregion
    }
}
