/*
 * Holds a project's Guid identifier and its name, both publicly settable.
 */
using System;

namespace IxbeLia.Dto
{
    public class ProjectDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }

    }
}
