/*
 * Track stores control points with lateral offset in X, height in Y and road width in Z, one point
 * per SectorDistance units of depth. It evaluates a Catmull-Rom spline through them. Center, Width
 * and Slope each call segment, which writes shared static scratch fields, so one evaluation must
 * finish before the next starts. Lift, Drag and Expand nudge a single point for editing. Bake
 * projects successive centre points from the camera outward and fills the vertex buffer with
 * ground, road and lane quads plus crest clip rectangles; Render draws that buffer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RainbowDriver
{
    class Track
    {
        /// <summary>
        /// Depth step between the centre points Bake projects.
        /// </summary>
        private const float SegmentLength = 1f;
        /// <summary>
        /// Fixed capacity of 5000 vertices; each AddPolygon call writes 6.
        /// </summary>
        public VertexPositionColor[] vertexData;
        public int vertexCount;

        private List<Vector3> trackPoints;
        
        public List<Vector3> GetTrackPoints()
        {
            return trackPoints;
        }

        public void Clear()
        {
            trackPoints = new List<Vector3>();
        }

        public void AddPoint(Vector3 v)
        {
            trackPoints.Add(v);
        }

        public Track()
        {
            // Scales the field initializer's 50, which has already run when the constructor body
            // starts.
            SectorDistance = (int)(SectorDistance * Engine.TrackScaler);
            ClipRectY = new float[MAX_CLIP_RECTS];
            ClipRectZ = new float[MAX_CLIP_RECTS];
            vertexData = new VertexPositionColor[5000];
            trackPoints = new List<Vector3>();
            for (int i = 0; i < 5000; i++)
            {
                // Random lateral offset shifted by −2.5; height is zero on every fourth point and
                // random otherwise; width 7.5.
                trackPoints.Add(new Vector3((Rand.Float() * 5) - 2.5f, i % 4 == 0 ? 0 : Rand.Float(10), 7.5f));
            }
        }
        /// <summary>
        /// Scratch values written by segment and the spline evaluators.
        /// </summary>
        private static float t, t2, t3;
        private static float w0, w1, w2, w3;
        private static int seg;

        /// <summary>
        /// Splits a depth into a point index and a fraction within that sector. It fails below
        /// index 1 (no previous point) and when index + 2 is past the list. Example: with
        /// SectorDistance 50 and distance 125, seg is 2 and t is 0.5.
        /// </summary>
        private bool segment(float distance)
        {
            t = distance;
            seg = (int)Math.Floor(t / SectorDistance);
            if (seg < 1)
                return false;
            if (seg + 2 < trackPoints.Count)
            {
                t = (t - (seg * SectorDistance)) / SectorDistance;
                return true;
            }
            return false;
        }
        int SectorDistance = 50;

        /// <summary>
        /// Returns −1 where the spline cannot be evaluated.
        /// </summary>
        public int GetSegment(float distance)
        {
            if (segment(distance))
            {
                return seg;
            }
            return -1;
        }

        public void Lift(float distance, float amount)
        {
            if (!segment(distance)) return;
            trackPoints[seg] = trackPoints[seg] + Vector3.Up * amount;
        }
        public void Drag(float distance, float amount)
        {
            if (!segment(distance)) return;
            trackPoints[seg] = trackPoints[seg] + Vector3.Right * amount;
        }
        /// <summary>
        /// Vector3.Backward is +Z, and Z holds width, so this widens the road at that point.
        /// </summary>
        public void Expand(float distance, float amount)
        {
            if (!segment(distance)) return;
            trackPoints[seg] = trackPoints[seg] + Vector3.Backward * amount;
        }

        public Vector3 Center(float distance, float xdisplace = 0)
        {
            // Outside the spline range the centre is a straight line at the height of point 1,
            // offset by xdisplace.
            if (!segment(distance))
                return Vector3.Backward * distance + Vector3.Up * trackPoints[1].Y + Vector3.Right * xdisplace;
            t2 = t * t;
            t3 = t2 * t;
            // Catmull-Rom weights, halved below: at t = 0 they give point seg exactly, and at t =
            // 1 they give point seg + 1.
            w0 = -t + 2 * t2 - t3;
            w1 = 2 - 5 * t2 + 3 * t3;
            w2 = t + 4 * t2 - 3 * t3;
            w3 = -t2 + t3;

            Vector3 cam = 0.5f * (w0 * trackPoints[seg - 1] + w1 * trackPoints[seg] + w2 * trackPoints[seg + 1] + w3 * trackPoints[seg + 2]);
            cam.X += xdisplace;
            // Z is replaced by the depth, because the control points' Z holds width.
            cam.Z = distance;
            return cam;
        }

        public float Width(float distance)
        {
            // Outside the range the width of point 1 is returned.
            if (!segment(distance))
                return trackPoints[1].Z;
            t2 = t * t;
            t3 = t2 * t;
            w0 = -t + 2 * t2 - t3;
            w1 = 2 - 5 * t2 + 3 * t3;
            w2 = t + 4 * t2 - 3 * t3;
            w3 = -t2 + t3;

            return (0.5f * (w0 * trackPoints[seg - 1] + w1 * trackPoints[seg] + w2 * trackPoints[seg + 1] + w3 * trackPoints[seg + 2])).Z;
        }
        /// <summary>
        /// Derivative of the same spline with respect to t rather than depth; outside the range it
        /// returns (0, 0, 1).
        /// </summary>
        public Vector3 Slope(float distance)
        {

            if (!segment(distance))
                return -Vector3.Forward;
            t2 = t * t;
            return 0.5f * (
                          (-trackPoints[seg - 1] + trackPoints[seg + 1]) +
                          (2 * (2 * trackPoints[seg - 1] - 5 * trackPoints[seg + 0] + 4 * trackPoints[seg + 1] - trackPoints[seg + 2]) * t) +
                          (3 * (-trackPoints[seg - 1] + 3 * trackPoints[seg + 0] - 3 * trackPoints[seg + 1] + trackPoints[seg + 2]) * t2)
                        );
        }

        public void Render(GraphicsDeviceManager graphics)
        {
            if (vertexCount > 0)
            {
                // The buffer holds whole triangles, three vertices each.
                graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, vertexData, 0, vertexCount / 3);
            }
        }
        /// <summary>
        /// Emits the quad as two triangles, (4, 2, 1) and (4, 3, 2), at Z = 0.
        /// </summary>
        public void AddPolygon(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, Color color)
        {
            this.vertexData[this.vertexCount].Position.X = x4;
            this.vertexData[this.vertexCount].Position.Y = y4;
            this.vertexData[this.vertexCount].Position.Z = 0;
            this.vertexData[this.vertexCount].Color = color;
            this.vertexCount++;
            this.vertexData[this.vertexCount].Position.X = x2;
            this.vertexData[this.vertexCount].Position.Y = y2;
            this.vertexData[this.vertexCount].Position.Z = 0;
            this.vertexData[this.vertexCount].Color = color;
            this.vertexCount++;
            this.vertexData[this.vertexCount].Position.X = x1;
            this.vertexData[this.vertexCount].Position.Y = y1;
            this.vertexData[this.vertexCount].Position.Z = 0;
            this.vertexData[this.vertexCount].Color = color;
            this.vertexCount++;

            this.vertexData[this.vertexCount].Position.X = x4;
            this.vertexData[this.vertexCount].Position.Y = y4;
            this.vertexData[this.vertexCount].Position.Z = 0;
            this.vertexData[this.vertexCount].Color = color;
            this.vertexCount++;
            this.vertexData[this.vertexCount].Position.X = x3;
            this.vertexData[this.vertexCount].Position.Y = y3;
            this.vertexData[this.vertexCount].Position.Z = 0;
            this.vertexData[this.vertexCount].Color = color;
            this.vertexCount++;
            this.vertexData[this.vertexCount].Position.X = x2;
            this.vertexData[this.vertexCount].Position.Y = y2;
            this.vertexData[this.vertexCount].Position.Z = 0;
            this.vertexData[this.vertexCount].Color = color;
            this.vertexCount++;

        }

        /// <summary>
        /// Smallest screen Y drawn so far; segments at or above it are hidden behind nearer road.
        /// </summary>
        public float HorizonLine;
        public const int MAX_CLIP_RECTS = 100;
        public float[] ClipRectZ;
        public float[] ClipRectY;
        public int ClipRects = 0;

        /// <summary>
        /// Rebuilds the buffer each call, starting one step behind the camera.
        /// </summary>
        public void Bake()
        {
            int n = 0;
            HorizonLine = Engine.Height;

            float cameraZ = Engine.Camera.Position.Z;
            int viewIndex = -1 + (int)(cameraZ / SegmentLength);

            // The first clip rectangle runs from the camera to the bottom of the screen.
            ClipRects = 1;
            ClipRectZ[0] = cameraZ;
            ClipRectY[0] = Engine.Height;

            Vector3 trackPoint = Engine.Track.Center(viewIndex * SegmentLength);

            Point last = new Point();
            Point current = new Point();
            current.world = trackPoint;
            this.vertexCount = 0;
            float lastDY = SegmentLength;
            for (n = 0; n * SegmentLength < Engine.Camera.DrawDistance; n++)
            {
                trackPoint = Engine.Track.Center((viewIndex + 1 + n) * SegmentLength);
                last.world = current.world;
                current.world = trackPoint;
                Engine.Camera.Project(ref last);
                Engine.Camera.Project(ref current);

                // A crest: the road had been climbing the screen by more than 0.5 per step and now
                // stops or turns back down.
                if ((current.screen.Y - last.screen.Y) >= 0 && lastDY < -0.5f)
                {
                    if (ClipRects < MAX_CLIP_RECTS)
                    {
                        ClipRectY[ClipRects] = current.screen.Y;
                        ClipRectZ[ClipRects] = current.world.Z;
                        ClipRects++;
                    }
                }
                lastDY = (current.screen.Y - last.screen.Y);

                // Skips steps behind the camera, steps that do not rise on screen, and steps
                // hidden by the horizon line.
                if ((current.world.Z < Engine.Camera.Position.Z) || (current.screen.Y >= last.screen.Y) || (current.screen.Y >= HorizonLine))
                    continue;
                float width = Engine.Track.Width(last.world.Z);
                float lanes = 2;
                // Half the road width in pixels, scaled by the projection at each end of the step.
                float roadW = last.scale * width * 0.5f * Engine.Width / 2f;
                float roadW2 = current.scale * Engine.Track.Width(current.world.Z) * 0.5f * Engine.Width / 2f;

                int numStripes = 4;

                // Lane marker width: with 2 lanes the divisor is max(32, 16) = 32.
                float laneW = roadW / Math.Max(32, 8 * lanes);
                float laneW2 = roadW2 / Math.Max(32, 8 * lanes);

                // Full-width ground band whose colour alternates every 4 steps.
                AddPolygon(0, last.screen.Y,
                           Engine.Width, last.screen.Y,
                           Engine.Width, current.screen.Y,
                           0, current.screen.Y,
                           Math.Floor((viewIndex + 1 + n) / (float)numStripes) % 2 == 0 ? new Color(new Vector3(0.9098039f, 0.84313726f, 0.78039217f)) : new Color(new Vector3(0.93333334f, 0.8666667f, 0.8039216f))
                           );

                //Road
                AddPolygon(last.screen.X - roadW, last.screen.Y,
                           last.screen.X + roadW, last.screen.Y,
                           current.screen.X + roadW2, current.screen.Y,
                           current.screen.X - roadW2, current.screen.Y,
                           Math.Floor((viewIndex + 1 + n) / (float)numStripes) % 2 == 0 ? new Color(0.6f, 0.6f, 0.6f) : new Color(0.58431375f, 0.58431375f, 0.58431375f)
                           );

                // Markers appear only on alternate 4-step groups, giving dashes; with 2 lanes the
                // loop draws one centre divider.
                if (Math.Floor((viewIndex + 1 + n) / (float)numStripes) % 2 == 0)
                {
                    float x1 = (last.screen.X - roadW) + roadW * 2 / lanes;
                    float x2 = (current.screen.X - roadW2) + roadW2 * 2 / lanes;
                    for (int part = 1; part < lanes; x1 += roadW * 2 / lanes, x2 += roadW2 * 2 / lanes, part++)
                        AddPolygon(
                                x1 - laneW / 2, last.screen.Y,
                                x1 + laneW / 2, last.screen.Y,
                                x2 + laneW2 / 2, current.screen.Y,
                                x2 - laneW2 / 2, current.screen.Y,
                                Color.White
                        );
                }


                if (current.screen.Y < HorizonLine)
                    HorizonLine = current.screen.Y;
            }
            // A final rectangle closes the list at the draw distance.
            if (ClipRects < MAX_CLIP_RECTS)
            {
                ClipRectY[ClipRects] = Engine.Height;
                ClipRectZ[ClipRects] = cameraZ + Engine.Camera.DrawDistance;
            }
            ClipRects++;
        }
    }
}
