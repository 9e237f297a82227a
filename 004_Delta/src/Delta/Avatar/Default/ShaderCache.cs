/*
 * Static registry of avatar shaders by name. GetShader prefers registered shaders and falls back
 * to Shader.Find. WarmupShader rebuilds one variant collection from every registered shader and
 * warms it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Avatar.Default
{
	public static class ShaderCache
	{
		private static ShaderVariantCollection shaderVariantCollection_ = new ShaderVariantCollection();

		private static Dictionary<string, Shader> shaders_ = new Dictionary<string, Shader>();

		public const string SHADER_PACKAGES_ASSET_PATH = "avatar_shaders/packages";
		
        // CombineMeshで合成したアバターのシェーダ
		public const string SHADER_NAME_FOR_COMBINED_MESH = "Unlit/Texture";

        public static void AddShader(Shader shader)
		{
			// A shader whose name is already registered replaces the earlier one.
			shaders_[shader.name] = shader;
		}

		public static Shader GetShader(string shader_name)
		{
			if (shaders_.ContainsKey(shader_name))
			{
				return shaders_[shader_name];
			}
			return Shader.Find(shader_name);
		}

		public static void WarmupShader()
		{
			shaderVariantCollection_.Clear();
			foreach (var shader in shaders_)
			{
				// The struct is added by value, so changing passType after the first Add yields a
				// second variant: each shader adds a ScriptableRenderPipeline variant and a
				// ShadowCaster variant.
				var shaderVariant = default(ShaderVariantCollection.ShaderVariant);
				shaderVariant.shader = shader.Value;
				shaderVariant.passType = UnityEngine.Rendering.PassType.ScriptableRenderPipeline;
				shaderVariantCollection_.Add(shaderVariant);
				shaderVariant.passType = UnityEngine.Rendering.PassType.ShadowCaster;
				shaderVariantCollection_.Add(shaderVariant);
			}
			shaderVariantCollection_.WarmUp();

		}
	}
}
