/*
 * Holds a shared IMapper and builds a MapperConfiguration from MappingProfile; callers must assign
 * Mapper themselves.
 */
using AutoMapper;

namespace ObreRo.Mapper
{
    public static class AutoMapperDriver
    {
        public static IMapper Mapper { get; set; }

        public static MapperConfiguration InitializeAutoMapper() =>
                new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile(new MappingProfile());
                });
    }
}
