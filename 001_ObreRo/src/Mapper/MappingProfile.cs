/*
 * Registers an AutoMapper profile that maps a DriverChartRequest onto a DriverAnalyticResponse.
 */
using AutoMapper;
using ObreRo.Model.Ralmenia.request;
using ObreRo.Model.Ralmenia.response;

namespace ObreRo.Mapper
{
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // Each listed member is copied from the source member of the same name. Members not
            // listed fall back to AutoMapper's name-based matching.
            CreateMap<DriverChartRequest, DriverAnalyticResponse>()
                .ForMember(d => d.TotalPayment, opt => opt.MapFrom(s => s.TotalPayment))
                .ForMember(d => d.StartDateTime, opt => opt.MapFrom(s => s.StartDateTime))
                .ForMember(d => d.EndDateTime, opt => opt.MapFrom(s => s.EndDateTime))
                .ForMember(d => d.TimeFrameType, opt => opt.MapFrom(s => s.TimeFrameType))
                .ForMember(d => d.TotalTrips, opt => opt.MapFrom(s => s.TotalTrips))
                .ForMember(d => d.CashPayment, opt => opt.MapFrom(s => s.CashPayment))
                .ForMember(d => d.NonCashPayment, opt => opt.MapFrom(s => s.NonCashPayment))
                .ForMember(d => d.TotalTip, opt => opt.MapFrom(s => s.TotalTip))
                .ForMember(d => d.TotalOnlineTimeMin, opt => opt.MapFrom(s => s.TotalOnlineTimeMin));
        }
    }
}
