/*
 * Builds the AutoMapper configuration that maps navigation-group domain interfaces onto web-side
 * concrete types. The configuration is created on the first call, and the same instance is
 * returned on every later call to that factory object.
 */
namespace Torrinor.WebApp.AppStart
{
	using AutoMapper;
	using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
	using Torrinor.BusinessDomains.NavigationGroups.Rendering;
	using Torrinor.WebApp.NavigationGroups;
	using Torrinor.WebApp.NavigationGroups.ViewModels;

	public class AutoMapperConfigurationFactory
	{
        private MapperConfiguration configuration;

        public MapperConfiguration CreateConfiguration()
		{
            if (this.configuration == null)
            {
                this.configuration = new MapperConfiguration(cfg =>
                {
                    cfg.CreateMap<IGroupDetails, GroupDetails>();
                    // TextFont here resolves to the view-model class, whose JSON names are CSS
                    // property names.
                    cfg.CreateMap<INodeFont, TextFont>();

                    cfg.CreateMap<ITextNodeRendering, NodeRenderData>();
                    cfg.CreateMap<IAnimationNodeRendering, AnimationNodeRendering>();
                });
            }

            return this.configuration;
		}
	}
}
