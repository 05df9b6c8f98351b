/*
 * Loads remediation instructions from an application resource or from raw JSON bytes, and turns
 * each instruction set's raw items into typed steps. LoadFromResource only fetches the bytes and
 * forwards them to LoadFromBytes. LoadFromBytes deserializes them and passes the result through
 * SetupAfterLoad, so callers get objects whose Items are already built. FindByEntity then picks an
 * instruction set by entity.
 */
using System.Collections.Generic;
using static ObmeLia.Remediation.RemediationEntities;
using ObmeLia.Utilities.Services;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using LanteLor.Utilities.Services;

namespace LanteLor.Models
{

    [DataContract]
    public class RemediationResources
    {
        /// <summary>
        /// Backing store for Instructions. Only the property carries a DataMember, so serialization
        /// goes through it.
        /// </summary>
        private List<RemediationInstructions> _instructions;

        public static RemediationResources LoadFromResource(
            System.Uri resource,
            IResourcesService resourcesService,
            ISerializeService serializeService)
        {
            return LoadFromBytes(
                resourcesService.LoadResourceFromApplication(resource, Application.ResourceAssembly),
                serializeService);
        }

        public static RemediationResources LoadFromBytes(byte[] jsonBytes, ISerializeService serializeService)
        {
            return SetupAfterLoad(serializeService.ReadObjectFromBytes<RemediationResources>(jsonBytes));
        }

        private static RemediationResources SetupAfterLoad(RemediationResources result)
        {
            // The deserialized object must contain "remediationInstructions", and every set must
            // contain RawItems. Otherwise these calls dereference null.
            result.Instructions.ForEach(instructions =>
                {
                    for (int index = 0; index < instructions.RawItems.Count; index++)
                    {
                        // Indexes are 1-based in list order: the third raw item gets Index 3, and
                        // its step keeps that number.
                        instructions.RawItems[index].Index = index + 1;
                    }

                    // A non-empty Link makes the item a RemediationLink whose Text is the link,
                    // and the item's Text and Image are dropped. Any other item becomes a
                    // RemediationStep with its Text and Image. Items is rebuilt from scratch each
                    // time.
                    instructions.Items = instructions.RawItems.Select(rawItem =>
                                                                      !string.IsNullOrEmpty(rawItem.Link)
                                                                          ? (IRemediationStep)
                                                                            new RemediationLink
                                                                            {
                                                                                Text = rawItem.Link,
                                                                                Index = rawItem.Index
                                                                            }
                                                                          : new RemediationStep
                                                                            {
                                                                                Text = rawItem.Text,
                                                                                Image = rawItem.Image,
                                                                                Index = rawItem.Index
                                                                            }
                                                ).ToList();
                });

            return result;
        }

        public RemediationInstructions FindByEntity(RemediationEntity entity)
        {
            // Returns null when Instructions is null or no set matches. When several sets share an
            // entity, the first one in list order wins.
            return Instructions?.Where(instr => instr.Entity == entity).FirstOrDefault();
        }

        [DataMember(Name = "remediationInstructions")]
        public System.Collections.Generic.List<RemediationInstructions> Instructions
        {
            get
            {
                return _instructions;
            }
            set
            {
                _instructions = value;
            }
        }
    }
}
