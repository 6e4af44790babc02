/*
 * Option and result records describing a single-track export and its extra output files.
 */
using StudioMaster.Core.Models;

namespace StudioMaster.Core.Export;
