/*
 * Copies platform transfers into core-system transfers by matching names, and fills a missing
 * scheduled date with the local time at which the mapping runs.
 */
using Garsabex.Platform.Core.Models;
using System;

namespace Garsabex.Platform.Implementations.SymitarConnect.Mapping
{
    public class CoreTransferToTransfer : AutoMapper.Profile
    {
        public CoreTransferToTransfer() {
            CreateMap<Transfer, Models.Transfer>()
                .ForMember(dest => dest.ScheduledDate, opts => opts.MapFrom(src => src.ScheduledDate ?? DateTime.Now));
        }
    }
}
