/*
 * xUnit tests of SolriTo.Graphics.Modeling against the MilkShape 3D ASCII file Data/model.txt,
 * read through the Ms3dAsciiReader singleton. They check what ReadFile loads, null on a bad header
 * or truncated file, bone animation with AdvanceToTime, the model transform, and texture
 * transforms. Many expected values depend on that file's exact contents and layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolriTo.Graphics.Math;
using SolriTo.Graphics.Modeling;
using Xunit;

namespace SolriTo.Tests
{
    public class ModelingTests
    {
        /// <summary>
        /// Resolves names under Data relative to the working directory; EngineTests also loads its
        /// model through it.
        /// </summary>
        internal static Model Read(string name)
        {
            return Ms3dAsciiReader.GetInstance().ReadFile(Path.Combine("Data", name));
        }

        [Fact]
        public void ReadFileLoadsMeshesMaterialsBonesAndComments()
        {
            Model model = Read("model.txt");

            Assert.NotNull(model);
            Assert.Equal(2, model.Meshes.Length);
            Mesh arm = model.Meshes[0];
            Assert.Equal("Arm", arm.Name);
            Assert.Equal(3, arm.Vertices.Length);
            Assert.Equal(new int[] { 0, 1, 2 }, arm.Indices);
            Assert.True(arm.Vertices[1].Normal == new Vector(0, 0, 1));
            // Texture coordinates come back as a Vector with z 0, and Meshes[1] has a Normals
            // array apart from its vertices' normals.
            Assert.True(arm.Vertices[1].TextureCoordinates == new Vector(1, 0, 0));
            Assert.True(model.Meshes[1].Normals[0] == new Vector(0, 1, 0));

            Assert.Equal(2, model.Materials.Length);
            Assert.Equal(new float[] { 0.8f, 0.6f, 0.4f, 1 }, arm.Material.Diffuse);
            Assert.Equal(12, arm.Material.Shininess);
            Assert.Equal("steel.bmp", arm.Material.Texture);
            // Materials point back to their Model, meshes share Material instances, and a material
            // without a texture gets the empty string rather than null.
            Assert.Same(model, arm.Material.Model);
            Assert.Same(model.Materials[1], model.Meshes[1].Material);
            Assert.Equal("", model.Materials[1].Texture);

            Assert.Null(model.Bones[0].Parent);
            Assert.Same(model.Bones[0], model.Bones[1].Parent);
            Assert.Equal(1, model.Duration, 5);
            Assert.Equal(new float[] { 0, 1 }, new float[] { model.Bones[0].AnimationKeys[0].Time, model.Bones[0].AnimationKeys[1].Time });
            Assert.True(model.Bones[0].AnimationKeys[1].Scale == new Vector(3, 3, 3));
            Assert.True(model.BoundingBox.Min == new Vector(-2, -2, -2) && model.BoundingBox.Max == new Vector(12, 4, 4));

            // a bone with one position key and two rotation keys: the second key turns the child by 90 degrees
            string file = Path.GetTempFileName();
            try
            {
                // The edits use 0-based indices into the file's lines, so they break if model.txt
                // changes layout; RemoveAt shifts what follows, so index 53 is taken after the
                // shift.
                List<string> lines = new List<string>(File.ReadAllLines(Path.Combine("Data", "model.txt")));
                lines[49] = "1";
                lines.RemoveAt(51);
                lines[53] = "25 0 0 1.5707964";
                File.WriteAllLines(file, lines);
                // ReadFile finishes inside try, so the temp file is deleted before the assertions
                // run on the loaded model.
                model = Ms3dAsciiReader.GetInstance().ReadFile(file);
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Equal(1, model.Bones[1].AnimationKeys[1].Time, 5);
            model.AdvanceToTime(1);
            MathTests.AssertNear(new Vector(13, 9, 0), model.FindMesh("Arm").Vertices[2].TransformedPosition);
        }

        [Fact]
        public void ReadFileGivesNullForAWrongHeaderOrABrokenFile()
        {
            string file = Path.GetTempFileName();
            try
            {
                // A first line other than the expected header gives null, as does model.txt cut to
                // its first 12 lines; ReadFile reports both as null rather than throwing.
                File.WriteAllText(file, "// Some other format\nMeshes: 0\n");
                Assert.Null(Ms3dAsciiReader.GetInstance().ReadFile(file));

                File.WriteAllText(file, string.Join("\n", File.ReadAllLines(Path.Combine("Data", "model.txt")), 0, 12));
                Assert.Null(Ms3dAsciiReader.GetInstance().ReadFile(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AdvanceToTimeInterpolatesKeysAndClampsToDuration()
        {
            Model model = Read("model.txt");
            Mesh arm = model.FindMesh("Arm");

            model.AdvanceToTime(0.5f);
            // halfway: the root bone is moved by (5, 0, 0) and scaled by 2, and its child with it
            MathTests.AssertNear(new Vector(7, 0, 0), arm.Vertices[0].TransformedPosition);
            // Vertex 0 at x 7 fits x 1 doubled plus 5. AssertNear needs the normal to come out
            // with length 1 despite the scale of 2.
            MathTests.AssertNear(new Vector(7, 2, 0), arm.Vertices[2].TransformedPosition);
            MathTests.AssertNear(new Vector(0, 0, 1), arm.TransformedNormals[0]);

            // A time past the end is clamped to Duration, 1. Vertex 0 reaching 13 fits x 1 scaled
            // by key 1's 3 and moved by 10, twice the halfway move.
            model.AdvanceToTime(5);
            Assert.Equal(model.Duration, model.Time);
            MathTests.AssertNear(new Vector(13, 0, 0), arm.Vertices[0].TransformedPosition);
        }

        [Fact]
        public void ModelTransformMovesVerticesNormalsAndBoundingBox()
        {
            Model model = Read("model.txt");
            Mesh floor = model.FindMesh("Floor");
            Assert.Null(model.FindMesh("Nothing"));

            model.Position = new Vector(10, 0, 0);
            model.Rotation = new Vector((float)Math.PI / 2, 0, 0);
            model.Scale = new Vector(2, 2, 2);
            // UpdateModelTransform builds the matrix from Position, Rotation and Scale, and
            // UpdateTransformedVertices applies it, so both must follow any change to the three,
            // in this order.
            model.UpdateModelTransform();
            model.UpdateTransformedVertices();

            // Bone index −1 gives the model's own transform, the same instance.
            Assert.Same(model.GetTransform(), model.GetBoneTransform(-1));
            // This fits a floor vertex at (0, 0, 1): scaled to (0, 0, 2), turned a quarter turn
            // about x to (0, −2, 0), then moved to (10, −2, 0); the up normal turns to +z.
            MathTests.AssertNear(new Vector(10, -2, 0), floor.Vertices[1].TransformedPosition);
            MathTests.AssertNear(new Vector(0, 0, 1), floor.TransformedNormals[0]);
            // From the loaded box (−2, −2, −2)-(12, 4, 4), scaling gives (−4, −4, −4)-(24, 8, 8).
            // The turn sends y to −z and z to y, giving y −8..4 and z −4..8, and the move shifts x
            // to 6..34.
            MathTests.AssertNear(new Vector(6, -8, -4), model.BoundingBox.Min);
            MathTests.AssertNear(new Vector(34, 4, 8), model.BoundingBox.Max);
        }

        [Fact]
        public void UpdateTextureCoordinatesAppliesTheTextureTransform()
        {
            Mesh arm = Read("model.txt").FindMesh("Arm");

            arm.TextureTransform = Matrix.Translation3d(0.5f, 0.25f, 0) * Matrix.Scale3d(2, 2, 1);
            arm.UpdateTextureCoordinates();

            // Vertex 1's (1, 0, 0) is scaled to (2, 0, 0), then moved by (0.5, 0.25, 0); the
            // translation applies last, as in the other matrix products.
            MathTests.AssertNear(new Vector(2.5f, 0.25f, 0), arm.Vertices[1].TransformedTextureCoordinates);
        }
    }
}
